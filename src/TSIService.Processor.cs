/*
 * Turns Thrift calls for TSIService into calls on an IAsync implementation and sends each answer
 * back. AsyncProcessor reads a message header and looks the method name up in a table its
 * constructor fills. It then passes the sequence id and both protocols to the delegate registered
 * for that name. A name not in the table gets an UnknownMethod exception reply, and the connection
 * stays open. The argument classes read their fields through ReadableStruct, and the result
 * classes write a TSStatus back as field 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Thrift;
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;
using Thrift.Transport;

public partial class TSIService
{
  /// <summary>
  /// Each method returns a TSStatus, the one value the result classes carry back; each test* method
  /// takes the same request type as the insert named without the prefix.
  /// </summary>
  public interface IAsync
  {
    Task<TSStatus> createMultiTimeseriesAsync(TSCreateMultiTimeseriesReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> deleteTimeseriesAsync(long sessionId, List<string> path, CancellationToken cancellationToken = default);
    Task<TSStatus> deleteStorageGroupsAsync(long sessionId, List<string> storageGroup, CancellationToken cancellationToken = default);
    Task<TSStatus> insertRecordAsync(TSInsertRecordReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> insertStringRecordAsync(TSInsertStringRecordReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> insertTabletAsync(TSInsertTabletReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> insertTabletsAsync(TSInsertTabletsReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> insertRecordsAsync(TSInsertRecordsReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> insertRecordsOfOneDeviceAsync(TSInsertRecordsOfOneDeviceReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> insertStringRecordsAsync(TSInsertStringRecordsReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> testInsertTabletAsync(TSInsertTabletReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> testInsertTabletsAsync(TSInsertTabletsReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> testInsertRecordAsync(TSInsertRecordReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> testInsertStringRecordAsync(TSInsertStringRecordReq req, CancellationToken cancellationToken = default);
    Task<TSStatus> testInsertRecordsAsync(TSInsertRecordsReq req, CancellationToken cancellationToken = default);
  }

  public partial class AsyncProcessor
  {
    /// <summary>
    /// The one handler every call goes to; Program hands a single processor to a thread pool
    /// server, so calls from different connections reach it at the same time.
    /// </summary>
    private readonly IAsync _iAsync;
    private readonly ILogger<AsyncProcessor> _logger;
    /// <summary>
    /// Maps the method name in a message header to its process delegate, which gets the sequence id
    /// and both protocols. Only the constructor writes it; afterwards it is only read.
    /// </summary>
    private readonly Dictionary<string, Func<int, TProtocol, TProtocol, CancellationToken, Task>> _processMap = new();

    /// <summary>
    /// A method added to IAsync also needs an entry in the table here, or calls to it are answered
    /// as unknown methods. The logger may be null, as the tests pass none.
    /// </summary>
    public AsyncProcessor(IAsync iAsync, ILogger<AsyncProcessor> logger = null)
    {
      _iAsync = iAsync;
      _logger = logger;
      _processMap["createMultiTimeseries"] = createMultiTimeseries_ProcessAsync;
      _processMap["deleteTimeseries"] = deleteTimeseries_ProcessAsync;
      _processMap["deleteStorageGroups"] = deleteStorageGroups_ProcessAsync;
      _processMap["insertRecord"] = insertRecord_ProcessAsync;
      _processMap["insertStringRecord"] = insertStringRecord_ProcessAsync;
      _processMap["insertTablet"] = insertTablet_ProcessAsync;
      _processMap["insertTablets"] = insertTablets_ProcessAsync;
      _processMap["insertRecords"] = insertRecords_ProcessAsync;
      _processMap["insertRecordsOfOneDevice"] = insertRecordsOfOneDevice_ProcessAsync;
      _processMap["insertStringRecords"] = insertStringRecords_ProcessAsync;
      _processMap["testInsertTablet"] = testInsertTablet_ProcessAsync;
      _processMap["testInsertTablets"] = testInsertTablets_ProcessAsync;
      _processMap["testInsertRecord"] = testInsertRecord_ProcessAsync;
      _processMap["testInsertStringRecord"] = testInsertStringRecord_ProcessAsync;
      _processMap["testInsertRecords"] = testInsertRecords_ProcessAsync;
    }

    /// <summary>
    /// Reads one message header and hands the call to the handler of its name. Returns false when
    /// the connection is gone.
    /// </summary>
    public async Task<bool> ProcessAsync(TProtocol iprot, TProtocol oprot, CancellationToken cancellationToken = default)
    {
      // Only transport and I/O failures are caught here; any other exception leaves this method.
      try
      {
        // The header carries the method name and the sequence id; the reply reuses the id so the
        // client can match the answer to its call.
        var msg = await iprot.ReadMessageBeginAsync(cancellationToken);
        if (_processMap.TryGetValue(msg.Name, out var process))
        {
          await process(msg.SeqID, iprot, oprot, cancellationToken);
          return true;
        }
        // The arguments of an unknown call are skipped as one struct and the message end is read,
        // so the input stays positioned at the next message and the connection can go on.
        await TProtocolUtil.SkipAsync(iprot, TType.Struct, cancellationToken);
        await iprot.ReadMessageEndAsync(cancellationToken);
        var x = new TApplicationException(TApplicationException.ExceptionType.UnknownMethod, $"Invalid method name: '{msg.Name}'");
        // The reply echoes the name and sequence id with the Exception message type. The flush
        // matters because a framed transport sends nothing until it is flushed.
        await oprot.WriteMessageBeginAsync(new TMessage(msg.Name, TMessageType.Exception, msg.SeqID), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
        await oprot.WriteMessageEndAsync(cancellationToken);
        await oprot.Transport.FlushAsync(cancellationToken);
        return true;
      }
      catch (Exception ex) when (ex is TTransportException || ex is IOException)
      {
        // False reports the connection as gone; a true return means another message may follow on
        // it.
        return false;
      }
    }
  }

  /// <summary>
  /// Wire shapes of each call's arguments and result; the class names follow the method names, one
  /// Args and one Result class for each entry in the process table.
  /// </summary>
  public class InternalStructs
  {
    /// <summary>
    /// The arguments of a call that takes one request struct as field 1.
    /// </summary>
    public class ReqArgs<T> : ReadableStruct where T : ReadableStruct, new()
    {
      /// <summary>
      /// Stays null when the message has no field 1 of struct type.
      /// </summary>
      public T Req { get; set; }

      protected override async ValueTask<bool> ReadFieldAsync(TProtocol iprot, TField field, CancellationToken cancellationToken)
      {
        // Any other id, or field 1 with another wire type, is left for ReadableStruct to skip.
        if (field.ID != 1 || field.Type != TType.Struct)
          return false;
        Req = await ReadStructAsync<T>(iprot, cancellationToken);
        return true;
      }
    }

    /// <summary>
    /// The arguments of the two deletes: the session id, then a list of paths or storage groups.
    /// </summary>
    public class SessionListArgs : ReadableStruct
    {
      public long SessionId { get; set; }
      /// <summary>
      /// Set from field 2 and exposed under a call-specific name by each subclass; null when the
      /// field is absent.
      /// </summary>
      protected List<string> Items;

      protected override async ValueTask<bool> ReadFieldAsync(TProtocol iprot, TField field, CancellationToken cancellationToken)
      {
        // Matching id and type together means a field with a known id but another wire type is
        // skipped rather than misread.
        switch (field.ID, field.Type)
        {
          case (1, TType.I64): SessionId = await iprot.ReadI64Async(cancellationToken); return true;
          case (2, TType.List): Items = await ReadStringsAsync(iprot, cancellationToken); return true;
          default: return false;
        }
      }
    }

    /// <summary>
    /// The result of every call: its status as field 0, written only when set.
    /// </summary>
    public class StatusResult
    {
      public TSStatus Success { get; set; }

      public async Task WriteAsync(TProtocol oprot, CancellationToken cancellationToken)
      {
        // The depth counter is raised for this struct and lowered in finally, so a failed write
        // does not leave it raised for later messages on the same protocol.
        oprot.IncrementRecursionDepth();
        try
        {
          await oprot.WriteStructBeginAsync(new TStruct(GetType().Name), cancellationToken);
          // With Success null an empty struct is written, and a reader finds no field 0; the
          // tests' ReadReply asserts on that id.
          if (Success != null)
          {
            await oprot.WriteFieldBeginAsync(new TField("Success", TType.Struct, 0), cancellationToken);
            await Success.WriteAsync(oprot, cancellationToken);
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

    public class createMultiTimeseriesArgs : ReqArgs<TSCreateMultiTimeseriesReq> { }
    /// <summary>
    /// The two deletes share one argument shape; Path and StorageGroup are two names for the same
    /// list read from field 2.
    /// </summary>
    public class deleteTimeseriesArgs : SessionListArgs { public List<string> Path => Items; }
    public class deleteStorageGroupsArgs : SessionListArgs { public List<string> StorageGroup => Items; }
    public class insertRecordArgs : ReqArgs<TSInsertRecordReq> { }
    public class insertStringRecordArgs : ReqArgs<TSInsertStringRecordReq> { }
    public class insertTabletArgs : ReqArgs<TSInsertTabletReq> { }
    public class insertTabletsArgs : ReqArgs<TSInsertTabletsReq> { }
    public class insertRecordsArgs : ReqArgs<TSInsertRecordsReq> { }
    public class insertRecordsOfOneDeviceArgs : ReqArgs<TSInsertRecordsOfOneDeviceReq> { }
    public class insertStringRecordsArgs : ReqArgs<TSInsertStringRecordsReq> { }
    public class testInsertTabletArgs : ReqArgs<TSInsertTabletReq> { }
    public class testInsertTabletsArgs : ReqArgs<TSInsertTabletsReq> { }
    public class testInsertRecordArgs : ReqArgs<TSInsertRecordReq> { }
    public class testInsertStringRecordArgs : ReqArgs<TSInsertStringRecordReq> { }
    public class testInsertRecordsArgs : ReqArgs<TSInsertRecordsReq> { }

    /// <summary>
    /// Every call replies with the same one-field shape; these subclasses differ only in the struct
    /// name that WriteAsync takes from GetType().Name.
    /// </summary>
    public class createMultiTimeseriesResult : StatusResult { }
    public class deleteTimeseriesResult : StatusResult { }
    public class deleteStorageGroupsResult : StatusResult { }
    public class insertRecordResult : StatusResult { }
    public class insertStringRecordResult : StatusResult { }
    public class insertTabletResult : StatusResult { }
    public class insertTabletsResult : StatusResult { }
    public class insertRecordsResult : StatusResult { }
    public class insertRecordsOfOneDeviceResult : StatusResult { }
    public class insertStringRecordsResult : StatusResult { }
    public class testInsertTabletResult : StatusResult { }
    public class testInsertTabletsResult : StatusResult { }
    public class testInsertRecordResult : StatusResult { }
    public class testInsertStringRecordResult : StatusResult { }
    public class testInsertRecordsResult : StatusResult { }
  }
}
