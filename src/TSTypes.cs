/*
 * Reads the request structs off a Thrift protocol and writes the status struct back.
 * ReadableStruct runs one field loop for every request type. Each subclass's ReadFieldAsync claims
 * a field by id and wire type and reads it. Any field left unclaimed is skipped, so unknown or
 * mistyped fields do not stop a read. Lists and nested structs go through shared helpers, BatchReq
 * gives the batched inserts their sub-requests, and TSStatus is written with its code always
 * present and its message only when set.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;

/// <summary>
/// A struct the server only reads. Each field goes to ReadFieldAsync by id and type; a field it
/// does not take (unknown, unused or of another type) is skipped.
/// </summary>
public abstract class ReadableStruct
{
  /// <summary>
  /// Returns true only when it has read the field's value; on false the caller skips the field, so
  /// an override must read nothing before returning false.
  /// </summary>
  protected abstract ValueTask<bool> ReadFieldAsync(TProtocol iprot, TField field, CancellationToken cancellationToken);

  public async Task ReadAsync(TProtocol iprot, CancellationToken cancellationToken)
  {
    // Nesting is counted on the protocol, which holds the recursion limit; finally lowers the
    // count even when a read fails.
    iprot.IncrementRecursionDepth();
    try
    {
      await iprot.ReadStructBeginAsync(cancellationToken);
      while (true)
      {
        var field = await iprot.ReadFieldBeginAsync(cancellationToken);
        if (field.Type == TType.Stop)
          break;
        // Skipping by the field's wire type keeps the reader lined up on the next field header.
        if (!await ReadFieldAsync(iprot, field, cancellationToken))
          await TProtocolUtil.SkipAsync(iprot, field.Type, cancellationToken);
        // Unclaimed fields keep their defaults: null for lists, strings and buffers, and 0 for
        // numbers.
        await iprot.ReadFieldEndAsync(cancellationToken);
      }
      await iprot.ReadStructEndAsync(cancellationToken);
    }
    finally
    {
      iprot.DecrementRecursionDepth();
    }
  }

  /// <summary>
  /// Used for nested structs; the new() constraint gives each element its own fresh instance.
  /// </summary>
  protected static async ValueTask<T> ReadStructAsync<T>(TProtocol iprot, CancellationToken cancellationToken) where T : ReadableStruct, new()
  {
    var item = new T();
    await item.ReadAsync(iprot, cancellationToken);
    return item;
  }

  /// <summary>
  /// The element count comes from the list header, and readElement is called exactly that many
  /// times before the list end is read.
  /// </summary>
  protected static async ValueTask<List<T>> ReadListAsync<T>(TProtocol iprot, Func<ValueTask<T>> readElement, CancellationToken cancellationToken)
  {
    var list = await iprot.ReadListBeginAsync(cancellationToken);
    var items = new List<T>(list.Count);
    for (var i = 0; i < list.Count; i++)
      items.Add(await readElement());
    await iprot.ReadListEndAsync(cancellationToken);
    return items;
  }

  protected static ValueTask<List<string>> ReadStringsAsync(TProtocol iprot, CancellationToken cancellationToken)
    => ReadListAsync(iprot, () => iprot.ReadStringAsync(cancellationToken), cancellationToken);
}

/// <summary>
/// A request that holds a list of items as field 2, after the session id.
/// </summary>
public abstract class BatchReq<T> : ReadableStruct where T : ReadableStruct, new()
{
  /// <summary>
  /// Read from field 2; field 1, the session id, is not claimed and is skipped. Stays null when
  /// field 2 is missing.
  /// </summary>
  protected List<T> Items;

  protected override async ValueTask<bool> ReadFieldAsync(TProtocol iprot, TField field, CancellationToken cancellationToken)
  {
    // Each element is read as a full struct of type T through ReadStructAsync.
    if (field.ID != 2 || field.Type != TType.List)
      return false;
    Items = await ReadListAsync(iprot, () => ReadStructAsync<T>(iprot, cancellationToken), cancellationToken);
    return true;
  }
}

/// <summary>
/// The reply of every call; Code carries the handler's outcome, such as 200, 400, 404 or 409.
/// </summary>
public class TSStatus
{
  public int Code { get; set; }
  public string Message { get; set; }

  public async Task WriteAsync(TProtocol oprot, CancellationToken cancellationToken)
  {
    oprot.IncrementRecursionDepth();
    try
    {
      await oprot.WriteStructBeginAsync(new TStruct("TSStatus"), cancellationToken);
      // Code is always written as field 1, so a status whose Code was never set sends 0.
      await oprot.WriteFieldBeginAsync(new TField("code", TType.I32, 1), cancellationToken);
      await oprot.WriteI32Async(Code, cancellationToken);
      await oprot.WriteFieldEndAsync(cancellationToken);
      // A null message is left off the wire; the reader then sees no field 2 and keeps its own
      // default.
      if (Message != null)
      {
        await oprot.WriteFieldBeginAsync(new TField("message", TType.String, 2), cancellationToken);
        await oprot.WriteStringAsync(Message, cancellationToken);
        await oprot.WriteFieldEndAsync(cancellationToken);
      }
      await oprot.WriteFieldStopAsync(cancellationToken);
      await oprot.WriteStructEndAsync(cancellationToken);
    }
    finally
    {
      oprot.DecrementRecursionDepth();
    }
  }
}

/// <summary>
/// Fields 2 and 3 are parallel lists: the data type code at index i belongs to the path at index i.
/// Field 1 is skipped.
/// </summary>
public class TSCreateMultiTimeseriesReq : ReadableStruct
{
  public List<string> Paths { get; set; }
  public List<int> DataTypes { get; set; }

  protected override async ValueTask<bool> ReadFieldAsync(TProtocol iprot, TField field, CancellationToken cancellationToken)
  {
    switch (field.ID, field.Type)
    {
      case (2, TType.List): Paths = await ReadStringsAsync(iprot, cancellationToken); return true;
      case (3, TType.List): DataTypes = await ReadListAsync(iprot, () => iprot.ReadI32Async(cancellationToken), cancellationToken); return true;
      default: return false;
    }
  }
}

/// <summary>
/// Values is binary sent with wire type String, which Thrift uses for both strings and binary. For
/// each measurement it holds a type-code byte and then the value.
/// </summary>
public class TSInsertRecordReq : ReadableStruct
{
  public string DeviceId { get; set; }
  public List<string> Measurements { get; set; }
  public byte[] Values { get; set; }
  public long Timestamp { get; set; }

  protected override async ValueTask<bool> ReadFieldAsync(TProtocol iprot, TField field, CancellationToken cancellationToken)
  {
    switch (field.ID, field.Type)
    {
      case (2, TType.String): DeviceId = await iprot.ReadStringAsync(cancellationToken); return true;
      case (3, TType.List): Measurements = await ReadStringsAsync(iprot, cancellationToken); return true;
      case (4, TType.String): Values = await iprot.ReadBinaryAsync(cancellationToken); return true;
      case (5, TType.I64): Timestamp = await iprot.ReadI64Async(cancellationToken); return true;
      default: return false;
    }
  }
}

public class TSInsertStringRecordReq : ReadableStruct
{
  public string DeviceId { get; set; }
  public List<string> Measurements { get; set; }
  /// <summary>
  /// One string per measurement, in the same order as Measurements; the handler converts each
  /// string to its series' type.
  /// </summary>
  public List<string> Values { get; set; }
  public long Timestamp { get; set; }

  protected override async ValueTask<bool> ReadFieldAsync(TProtocol iprot, TField field, CancellationToken cancellationToken)
  {
    switch (field.ID, field.Type)
    {
      case (2, TType.String): DeviceId = await iprot.ReadStringAsync(cancellationToken); return true;
      case (3, TType.List): Measurements = await ReadStringsAsync(iprot, cancellationToken); return true;
      case (4, TType.List): Values = await ReadStringsAsync(iprot, cancellationToken); return true;
      case (5, TType.I64): Timestamp = await iprot.ReadI64Async(cancellationToken); return true;
      default: return false;
    }
  }
}

/// <summary>
/// Values holds Measurements.Count times Timestamps.Count values, laid out measurement by
/// measurement; Types holds one code per measurement.
/// </summary>
public class TSInsertTabletReq : ReadableStruct
{
  public string DeviceId { get; set; }
  public List<string> Measurements { get; set; }
  public List<int> Types { get; set; }
  public List<long> Timestamps { get; set; }
  public byte[] Values { get; set; }

  protected override async ValueTask<bool> ReadFieldAsync(TProtocol iprot, TField field, CancellationToken cancellationToken)
  {
    switch (field.ID, field.Type)
    {
      case (2, TType.String): DeviceId = await iprot.ReadStringAsync(cancellationToken); return true;
      case (3, TType.List): Measurements = await ReadStringsAsync(iprot, cancellationToken); return true;
      case (4, TType.List): Types = await ReadListAsync(iprot, () => iprot.ReadI32Async(cancellationToken), cancellationToken); return true;
      case (5, TType.List): Timestamps = await ReadListAsync(iprot, () => iprot.ReadI64Async(cancellationToken), cancellationToken); return true;
      case (6, TType.String): Values = await iprot.ReadBinaryAsync(cancellationToken); return true;
      default: return false;
    }
  }
}

/// <summary>
/// The three lists are parallel, one entry per record: the i-th timestamp goes with the i-th
/// measurement list and the i-th value buffer.
/// </summary>
public class TSInsertRecordsOfOneDeviceReq : ReadableStruct
{
  public string DeviceId { get; set; }
  public List<List<string>> MeasurementsList { get; set; }
  public List<byte[]> ValuesList { get; set; }
  public List<long> Timestamps { get; set; }

  protected override async ValueTask<bool> ReadFieldAsync(TProtocol iprot, TField field, CancellationToken cancellationToken)
  {
    switch (field.ID, field.Type)
    {
      case (2, TType.String): DeviceId = await iprot.ReadStringAsync(cancellationToken); return true;
      // A list of lists: each element is itself read as a list of strings.
      case (3, TType.List): MeasurementsList = await ReadListAsync(iprot, () => ReadStringsAsync(iprot, cancellationToken), cancellationToken); return true;
      case (4, TType.List): ValuesList = await ReadListAsync(iprot, () => iprot.ReadBinaryAsync(cancellationToken), cancellationToken); return true;
      case (5, TType.List): Timestamps = await ReadListAsync(iprot, () => iprot.ReadI64Async(cancellationToken), cancellationToken); return true;
      default: return false;
    }
  }
}

/// <summary>
/// The tablets come from field 2 through BatchReq.
/// </summary>
public class TSInsertTabletsReq : BatchReq<TSInsertTabletReq>
{
  public List<TSInsertTabletReq> Tablets => Items;
}

public class TSInsertRecordsReq : BatchReq<TSInsertRecordReq>
{
  public List<TSInsertRecordReq> Records => Items;
}

public class TSInsertStringRecordsReq : BatchReq<TSInsertStringRecordReq>
{
  public List<TSInsertStringRecordReq> Records => Items;
}
