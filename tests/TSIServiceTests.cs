/*
 * Checks the service end to end through its wire format. Most tests encode a call with the binary
 * protocol into a memory buffer, run it through a fresh processor and handler, and decode the
 * status in the reply. They therefore cover argument reading, the handler and status writing
 * together. Store contents are probed by deleting series: 200 shows the paths existed, and 404
 * shows one did not. One test starts Program.Main on a free port and talks to it over TCP.
 * Requests are nested object arrays that Write turns into Thrift structs, with array index i as
 * field i + 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Thrift;
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Transport;
using Thrift.Transport.Client;
using Xunit;

public class TSIServiceTests
{
  /// <summary>
  /// xUnit builds a new instance for each test, so every test starts with an empty store.
  /// </summary>
  private readonly TSIService.AsyncProcessor _processor = new(new TSIServiceHandler());

  [Fact]
  public async Task CreateMultiTimeseriesCreatesEachPath()
  {
    // Codes 1 and 5 are INT32 and TEXT in the handler's DataType order.
    Assert.Equal((200, null), await Create(["root.d.a", "root.d.b"], [1, 5]));
    // Deleting both paths is how the test sees that they exist; 200 needs every path to be
    // present.
    Assert.Equal(200, (await DeleteTimeseries("root.d.a", "root.d.b")).Code);
  }

  [Fact]
  public async Task DeleteTimeseriesRemovesEachPath()
  {
    await Create(["root.d.a", "root.d.b"], [1, 5]);
    Assert.Equal((200, null), await DeleteTimeseries("root.d.a", "root.d.b"));
    // root.d.b is gone after the first delete, so deleting it again gives 404.
    Assert.Equal(404, (await DeleteTimeseries("root.d.b")).Code);
  }

  [Fact]
  public async Task DeleteStorageGroupsRemovesTheSeriesUnderEachGroupOnly()
  {
    // root.sg10.d.a starts with root.sg1 but not with root.sg1 followed by a dot, so it must
    // survive the delete.
    await Create(["root.sg1.d.a", "root.sg2.d.a", "root.sg10.d.a"], [1, 1, 1]);
    Assert.Equal((200, null), await Call("deleteStorageGroups", [0L, new List<string> { "root.sg1", "root.sg2" }]));
    Assert.Equal(404, (await DeleteTimeseries("root.sg1.d.a")).Code);
    Assert.Equal(404, (await DeleteTimeseries("root.sg2.d.a")).Code);
    Assert.Equal(200, (await DeleteTimeseries("root.sg10.d.a")).Code);
  }

  [Theory]
  [InlineData("insertRecord")]
  [InlineData("insertStringRecord")]
  [InlineData("insertTablet")]
  [InlineData("insertTablets")]
  [InlineData("insertRecords")]
  [InlineData("insertRecordsOfOneDevice")]
  [InlineData("insertStringRecords")]
  [InlineData("testInsertTablet")]
  [InlineData("testInsertTablets")]
  [InlineData("testInsertRecord")]
  [InlineData("testInsertStringRecord")]
  [InlineData("testInsertRecords")]
  public async Task EachInsertAnswers200AndOnlyTheRealOneWrites(string method)
  {
    Assert.Equal((200, null), await Call(method, [await InsertRequest(method)]));
    // Every request writes root.d.a and root.d.b. The real inserts leave both to delete, while the
    // test* calls leave the store empty, so the first path is already missing and the answer is
    // 404.
    Assert.Equal(method.StartsWith("test") ? 404 : 200, (await DeleteTimeseries("root.d.a", "root.d.b")).Code);
  }

  [Fact]
  public async Task CreateAnswers409ForAnExistingPathAnd400ForAnUnknownTypeCode()
  {
    await Create(["root.d.a"], [1]);
    AssertStatus(409, "root.d.a", await Create(["root.d.a"], [1]));
    // 6 is one past TEXT, the last defined code.
    AssertStatus(400, "root.d.b", await Create(["root.d.b"], [6]));
  }

  [Fact]
  public async Task DeletesAnswer404ForAMissingPathOrGroup()
  {
    AssertStatus(404, "root.d.a", await DeleteTimeseries("root.d.a"));
    AssertStatus(404, "root.sg", await Call("deleteStorageGroups", [0L, new List<string> { "root.sg" }]));
  }

  [Fact]
  public async Task InsertsAnswer400ForAValueOfAnotherTypeOrAStringThatDoesNotConvert()
  {
    await Create(["root.d.a"], [1]);
    // The record sends TEXT to an INT32 series, so the type check rejects it.
    AssertStatus(400, "root.d.a", await Call("insertRecord", [Record(1, ["a"], await Values(true, "x"))]));
    // The string "x" does not parse as INT32, the type of the existing series.
    AssertStatus(400, "root.d.a", await Call("insertStringRecord", [StringRecord(1, ["a"], ["x"])]));
    Assert.Equal(200, (await Call("insertStringRecord", [StringRecord(1, ["a"], ["5"])])).Code);
  }

  [Fact]
  public async Task TestInsertsCheckAsTheirInsertButWriteNothing()
  {
    // The second record meets the INT32 series that the first would create.
    var records = Batch(Record(1, ["a"], await Values(true, 1)), Record(2, ["a"], await Values(true, "x")));
    // Expects the same 400 that the real insertRecords would give, though nothing was stored.
    AssertStatus(400, "root.d.a", await Call("testInsertRecords", [records]));
    // The test call left no series behind.
    Assert.Equal(404, (await DeleteTimeseries("root.d.a")).Code);
  }

  [Fact]
  public async Task ABatchStopsAtItsFirstFailingItemAndKeepsTheOnesBefore()
  {
    // root.d.b is TEXT, so the second record's INT32 value fails and the third record is never
    // reached.
    await Create(["root.d.b"], [5]);
    var records = Batch(Record(1, ["a"], await Values(true, 1)), Record(1, ["b"], await Values(true, 2)), Record(1, ["c"], await Values(true, 3)));
    AssertStatus(400, "root.d.b", await Call("insertRecords", [records]));
    // The first record, which comes before the failing one, stays stored.
    Assert.Equal(200, (await DeleteTimeseries("root.d.a")).Code);
    Assert.Equal(404, (await DeleteTimeseries("root.d.c")).Code);
  }

  [Fact]
  public async Task ValuesThatEndEarlyOrHoldAnUnknownTypeCodeAnswerInternalError()
  {
    // The first buffer is one byte short of its INT32 value; the second starts with a type code
    // that the handler's enum does not define.
    foreach (var values in new[] { (await Values(true, 1))[..4], [9, 0, 0, 0, 1] })
    {
      // The handler throws on both, and the test expects that to come back as an InternalError
      // exception reply, which ReadReply rethrows.
      var error = await Assert.ThrowsAsync<TApplicationException>(() => Call("insertRecord", [Record(1, ["a"], values)]));
      Assert.Equal(TApplicationException.ExceptionType.InternalError, error.Type);
    }
  }

  [Fact]
  public async Task AnUnknownMethodIsAnsweredWithUnknownMethod()
  {
    // [0L] makes an argument struct with one i64 field; the processor skips it whole before it
    // answers.
    var error = await Assert.ThrowsAsync<TApplicationException>(() => Call("insertNothing", [0L]));
    Assert.Equal(TApplicationException.ExceptionType.UnknownMethod, error.Type);
  }

  [Fact]
  public async Task MainServesCallsOverTcpWhileAnotherConnectionIsOpen()
  {
    // Binding port 0 lets the system pick a free port, which is released before Main listens on
    // it.
    var listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    var port = ((IPEndPoint)listener.LocalEndpoint).Port;
    listener.Stop();
    // Main is started but not awaited; it keeps serving for the rest of the test process.
    _ = Program.Main([port.ToString()]);
    // The first connection stays open and idle while the second one calls, so the reply shows that
    // connections are served side by side.
    var first = await Connect(port);
    var second = await Connect(port);
    await WriteCall(second, "createMultiTimeseries", [new object[] { 0L, new List<string> { "root.d.a" }, new List<int> { 1 } }]);
    // The timeout makes a server stuck on the first connection fail the test instead of hanging
    // it.
    Assert.Equal((200, null), await ReadReply(second, "createMultiTimeseries").WaitAsync(TimeSpan.FromSeconds(10)));
    first.Transport.Close();
  }

  private static async Task<TProtocol> Connect(int port)
  {
    var transport = new TFramedTransport(new TSocketTransport("localhost", port, new TConfiguration()));
    // Retries while the server starts: the filter stops catching once tries reaches 50, so after
    // 50 waits of 100 milliseconds the next failure ends the test.
    for (var tries = 0; !transport.IsOpen; tries++)
      try { await transport.OpenAsync(default); }
      catch (TTransportException) when (tries < 50) { await Task.Delay(100); }
    return new TBinaryProtocol(transport);
  }

  /// <summary>
  /// Checks only that the message contains the path, not its exact wording.
  /// </summary>
  private static void AssertStatus(int code, string path, (int Code, string Message) status)
  {
    Assert.Equal(code, status.Code);
    Assert.Contains(path, status.Message);
  }

  private Task<(int Code, string Message)> Create(List<string> paths, List<int> dataTypes)
    => Call("createMultiTimeseries", [new object[] { 0L, paths, dataTypes }]);

  /// <summary>
  /// Session id as field 1 and the path list as field 2, the layout SessionListArgs reads.
  /// </summary>
  private Task<(int Code, string Message)> DeleteTimeseries(params string[] paths)
    => Call("deleteTimeseries", [0L, new List<string>(paths)]);

  /// <summary>A request of each insert call that writes root.d.a and root.d.b, in two items where it takes a list.</summary>
  private static async Task<object[]> InsertRequest(string method) => method switch
  {
    "insertRecord" or "testInsertRecord" => Record(1, ["a", "b"], await Values(true, 1, "x")),
    "insertStringRecord" or "testInsertStringRecord" => StringRecord(1, ["a", "b"], ["1", "x"]),
    "insertTablet" or "testInsertTablet" => Tablet(["a", "b"], [1, 5], await Values(false, 1, 2, "x", "y")),
    "insertTablets" or "testInsertTablets" => Batch(Tablet(["a"], [1], await Values(false, 1, 2)), Tablet(["b"], [5], await Values(false, "x", "y"))),
    "insertRecords" or "testInsertRecords" => Batch(Record(1, ["a"], await Values(true, 1)), Record(2, ["b"], await Values(true, "x"))),
    "insertStringRecords" => Batch(StringRecord(1, ["a"], ["1"]), StringRecord(2, ["b"], ["x"])),
    _ => [0L, "root.d", new List<List<string>> { new() { "a" }, new() { "b" } }, new List<byte[]> { await Values(true, 1), await Values(true, "x") }, new List<long> { 1, 2 }],
  };

  /// <summary>
  /// Fields 1 to 5 match TSInsertRecordReq: session id, device, measurements, value buffer and
  /// timestamp.
  /// </summary>
  private static object[] Record(long time, List<string> measurements, byte[] values) => [0L, "root.d", measurements, values, time];

  private static object[] StringRecord(long time, List<string> measurements, List<string> values) => [0L, "root.d", measurements, values, time];

  /// <summary>
  /// Every tablet uses timestamps 1 and 2, so its buffer needs two values for each measurement.
  /// </summary>
  private static object[] Tablet(List<string> measurements, List<int> types, byte[] values) => [0L, "root.d", measurements, types, new List<long> { 1, 2 }, values];

  /// <summary>
  /// Session id as field 1 and the items as a list of structs in field 2, the layout BatchReq
  /// reads.
  /// </summary>
  private static object[] Batch(params object[][] items) => [0L, new List<object[]>(items)];

  /// <summary>INT32 (int) and TEXT (string) values, big-endian as Thrift's own; typed puts each value's type code first, as in a record.</summary>
  private static async Task<byte[]> Values(bool typed, params object[] values)
  {
    // Writing through TBinaryProtocol gives big-endian numbers, and strings as a four-byte length
    // followed by UTF-8 bytes, which is the layout ReadValue expects for INT32 and TEXT.
    var buffer = new TMemoryBufferTransport(new TConfiguration());
    TProtocol protocol = new TBinaryProtocol(buffer);
    foreach (var value in values)
    {
      if (typed)
        await protocol.WriteByteAsync((sbyte)(value is int ? 1 : 5));
      await (value is int i ? protocol.WriteI32Async(i) : protocol.WriteStringAsync((string)value));
    }
    return buffer.GetBuffer();
  }

  /// <summary>Sends one call through the processor, as the server does, and returns the status of its reply.</summary>
  private async Task<(int Code, string Message)> Call(string method, object[] args)
  {
    // The request and the reply use separate buffers; each is rewound before it is read.
    var request = new TMemoryBufferTransport(new TConfiguration());
    var reply = new TMemoryBufferTransport(new TConfiguration());
    await WriteCall(new TBinaryProtocol(request), method, args);
    request.Seek(0, SeekOrigin.Begin);
    // True means the processor did not treat the connection as gone.
    Assert.True(await _processor.ProcessAsync(new TBinaryProtocol(request), new TBinaryProtocol(reply)));
    reply.Seek(0, SeekOrigin.Begin);
    return await ReadReply(new TBinaryProtocol(reply), method);
  }

  private static async Task WriteCall(TProtocol protocol, string method, object[] args)
  {
    // ReadReply checks that the reply carries this same sequence id, 7.
    await protocol.WriteMessageBeginAsync(new TMessage(method, TMessageType.Call, 7));
    await Write(protocol, args);
    await protocol.WriteMessageEndAsync();
    await protocol.Transport.FlushAsync(default);
  }

  /// <summary>Writes an int, long, string, byte[], a List of them, or a struct: an object[] whose item i is field i + 1.</summary>
  private static async Task Write(TProtocol protocol, object value)
  {
    // The byte[] and object[] cases must come before IList, because arrays implement IList and
    // would otherwise be written as lists.
    switch (value)
    {
      case int i: await protocol.WriteI32Async(i); break;
      case long l: await protocol.WriteI64Async(l); break;
      case string s: await protocol.WriteStringAsync(s); break;
      case byte[] b: await protocol.WriteBinaryAsync(b); break;
      case object[] fields:
        await protocol.WriteStructBeginAsync(new TStruct(""));
        for (var i = 0; i < fields.Length; i++)
        {
          // The field type is taken from the value at run time, so no field may be null.
          await protocol.WriteFieldBeginAsync(new TField("", TypeOf(fields[i].GetType()), (short)(i + 1)));
          await Write(protocol, fields[i]);
          await protocol.WriteFieldEndAsync();
        }
        await protocol.WriteFieldStopAsync();
        await protocol.WriteStructEndAsync();
        break;
      case IList list:
        // The element type comes from the list's generic argument, so only generic lists work
        // here; a List<object[]> becomes a list of structs and a List<List<string>> a list of
        // lists.
        await protocol.WriteListBeginAsync(new TList(TypeOf(list.GetType().GetGenericArguments()[0]), list.Count));
        foreach (var item in list)
          await Write(protocol, item);
        await protocol.WriteListEndAsync();
        break;
    }
  }

  /// <summary>
  /// Any type not matched above is treated as a list.
  /// </summary>
  private static TType TypeOf(Type type)
    => type == typeof(int) ? TType.I32 : type == typeof(long) ? TType.I64
     : type == typeof(string) || type == typeof(byte[]) ? TType.String
     : type == typeof(object[]) ? TType.Struct : TType.List;

  private static async Task<(int Code, string Message)> ReadReply(TProtocol protocol, string method)
  {
    var message = await protocol.ReadMessageBeginAsync();
    // The processor must echo the call's method name and sequence id.
    Assert.Equal((method, 7), (message.Name, message.SeqID));
    if (message.Type == TMessageType.Exception)
      throw await TApplicationException.ReadAsync(protocol, default);
    await protocol.ReadStructBeginAsync();
    // Field 0 is the status; an empty result struct fails this check.
    Assert.Equal(0, (await protocol.ReadFieldBeginAsync()).ID);
    await protocol.ReadStructBeginAsync();
    (int Code, string Message) status = (0, null);
    // Field 1 is the code, and any other field is read as the message string, field 2 in TSStatus.
    // A missing message stays null, which is why successful calls compare equal to (200, null).
    for (var field = await protocol.ReadFieldBeginAsync(); field.Type != TType.Stop; field = await protocol.ReadFieldBeginAsync())
      if (field.ID == 1)
        status.Code = await protocol.ReadI32Async();
      else
        status.Message = await protocol.ReadStringAsync();
    return status;
  }
}
