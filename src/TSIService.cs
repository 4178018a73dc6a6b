/*
 * Serves one remote call per async handler: each handler decodes that call's argument struct from
 * the input protocol, finishes reading the incoming message, awaits the matching method on the
 * handler held in _iAsync, and writes the answer to the output protocol under the caller's seqid.
 * A normal return is sent as a Reply message carrying the result struct. Any exception other than
 * a transport exception is logged, to _logger when it is set and to standard error otherwise, and
 * is sent as an Exception message carrying a generic InternalError. Transport exceptions, and any
 * failure while reading the arguments, propagate to the caller with no response written. Every
 * handler that gets through its write path ends by closing the outgoing message and flushing the
 * output transport.
 */
#pragma warning disable CS0472
#pragma warning disable CS8669
#pragma warning disable CS0612

using System;
using Thrift;

public partial class TSIService
{
  public partial class AsyncProcessor : Thrift.Processor.ITAsyncProcessor
  {
    /// <summary>
    /// Handles one createMultiTimeseries call whose message header has already been read from
    /// iprot. The body is read, the service is invoked, and one response message is built on oprot
    /// carrying the same seqid, so the client can pair the reply with its request.
    /// </summary>
    public async global::System.Threading.Tasks.Task createMultiTimeseries_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      // The args struct is filled entirely from iprot. Its read sits outside the try below, so a
      // malformed or truncated request throws out of this method and no reply is written for it.
      InternalStructs.createMultiTimeseriesArgs args = new InternalStructs.createMultiTimeseriesArgs();
      await args.ReadAsync(iprot, cancellationToken);
      // Consumes the end of the incoming message only after all argument fields are read, leaving
      // iprot at the next message boundary before any work starts.
      await iprot.ReadMessageEndAsync(cancellationToken);
      // The result struct is created empty and filled only if the service call returns normally.
      // On failure it is never written.
      InternalStructs.createMultiTimeseriesResult result = new InternalStructs.createMultiTimeseriesResult();
      try
      {
        // The whole request struct is passed through unchanged. Whatever the service returns
        // becomes the Success field that is serialized back to the client.
        result.Success = await _iAsync.createMultiTimeseriesAsync(args.Req, cancellationToken);
        // The message name must equal the name the client called, and the type Reply marks a
        // normal return. Together with seqid, this lets the client match the response to the
        // request.
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("createMultiTimeseries", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        // Transport failures mean the connection itself is unusable, so no error reply is
        // attempted. The exception goes to the caller that owns the connection.
        throw;
      }
      catch (global::System.Exception ex)
      {
        // The full message, including ex.Message and the processor's type name, is kept only in
        // the server-side log. The client never receives it.
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        // A null _logger is allowed. In that case the text goes to standard error, and the
        // exception object with its stack trace is not logged.
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        // The client receives only the InternalError type and the fixed text " Internal error.",
        // whatever the real cause was.
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        // Same method name and seqid as the normal reply, but with type Exception, so the client
        // reads a TApplicationException instead of a result struct. If the failure happened after
        // the Reply header was already written, this header follows the partial output.
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("createMultiTimeseries", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      // Runs after either the reply or the exception branch. A rethrown transport exception skips
      // it.
      await oprot.WriteMessageEndAsync(cancellationToken);
      // Without the flush, the encoded response may stay buffered in the transport and the client
      // would keep waiting.
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles deleteTimeseries using the same read, invoke, reply-or-exception sequence as the
    /// other handlers, under its own message name.
    /// </summary>
    public async global::System.Threading.Tasks.Task deleteTimeseries_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      // The args struct is read before the try, so a decoding failure escapes without any reply.
      InternalStructs.deleteTimeseriesArgs args = new InternalStructs.deleteTimeseriesArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.deleteTimeseriesResult result = new InternalStructs.deleteTimeseriesResult();
      try
      {
        // Unlike the request-struct handlers, this call passes two separate fields, SessionId and
        // Path, from the decoded args. Their meaning and validation belong to the service
        // implementation.
        result.Success = await _iAsync.deleteTimeseriesAsync(args.SessionId, args.Path, cancellationToken);
        // The Reply header uses the name "deleteTimeseries" and echoes seqid back to the client.
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("deleteTimeseries", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        // Only the server log sees the original error text; the client gets a generic
        // InternalError.
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("deleteTimeseries", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      // Ends and flushes the response for both the Reply and the Exception paths.
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles deleteStorageGroups by reading its args, invoking the service, and writing a Reply
    /// or an InternalError Exception message under the incoming seqid.
    /// </summary>
    public async global::System.Threading.Tasks.Task deleteStorageGroups_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.deleteStorageGroupsArgs args = new InternalStructs.deleteStorageGroupsArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.deleteStorageGroupsResult result = new InternalStructs.deleteStorageGroupsResult();
      try
      {
        // Passes SessionId and StorageGroup as separate arguments instead of a single request
        // struct. Any empty or null value is handed to the service as it was decoded.
        result.Success = await _iAsync.deleteStorageGroupsAsync(args.SessionId, args.StorageGroup, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("deleteStorageGroups", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        // A transport failure is rethrown, leaving the partially written response, if any, to the
        // connection owner.
        throw;
      }
      catch (global::System.Exception ex)
      {
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        // The real exception is replaced with InternalError, so the client cannot tell a failed
        // deletion from any other server-side fault.
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("deleteStorageGroups", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      // The flush sends the buffered response for this single call.
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles insertRecord: it decodes the request struct, passes it to the service, and returns
    /// the service result or a generic error.
    /// </summary>
    public async global::System.Threading.Tasks.Task insertRecord_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.insertRecordArgs args = new InternalStructs.insertRecordArgs();
      await args.ReadAsync(iprot, cancellationToken);
      // The message end is read before the service call, so the incoming stream is fully consumed
      // even if the insert later fails.
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.insertRecordResult result = new InternalStructs.insertRecordResult();
      try
      {
        // args.Req is forwarded as decoded. This handler does not check whether it is null.
        result.Success = await _iAsync.insertRecordAsync(args.Req, cancellationToken);
        // The reply is tagged "insertRecord" and the same seqid so the client can match it.
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertRecord", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        // Logged with the concrete processor type name so this failure can be told apart from
        // other processors in the logs.
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertRecord", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles insertStringRecord with the same structure as insertRecord, dispatching to
    /// insertStringRecordAsync.
    /// </summary>
    public async global::System.Threading.Tasks.Task insertStringRecord_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.insertStringRecordArgs args = new InternalStructs.insertStringRecordArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.insertStringRecordResult result = new InternalStructs.insertStringRecordResult();
      try
      {
        // Forwards the decoded request struct and stores the service's return value in the result
        // struct.
        result.Success = await _iAsync.insertStringRecordAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertStringRecord", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        // On a non-transport error, the message is logged and the client sees only the generic
        // InternalError text.
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertStringRecord", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      // The flush makes sure the client receives either the Reply or the Exception message.
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles insertTablet: one request struct in, one service result or generic error out.
    /// </summary>
    public async global::System.Threading.Tasks.Task insertTablet_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.insertTabletArgs args = new InternalStructs.insertTabletArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.insertTabletResult result = new InternalStructs.insertTabletResult();
      try
      {
        // The service call is the only step that produces the success value. Serialization errors
        // raised after it are also turned into an Exception message by the catch below.
        result.Success = await _iAsync.insertTabletAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertTablet", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        // Transport errors are not converted into an error reply.
        throw;
      }
      catch (global::System.Exception ex)
      {
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertTablet", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      // Closes the outgoing message; both branches above must have opened one with
      // WriteMessageBeginAsync first.
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles insertTablets, the batch form of insertTablet, with the same read, invoke and
    /// respond steps.
    /// </summary>
    public async global::System.Threading.Tasks.Task insertTablets_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.insertTabletsArgs args = new InternalStructs.insertTabletsArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.insertTabletsResult result = new InternalStructs.insertTabletsResult();
      try
      {
        // Any size limits on the batch held in args.Req are enforced, if at all, by the service
        // implementation, not by this handler.
        result.Success = await _iAsync.insertTabletsAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertTablets", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        // Builds the server-side log text; ex.Message is never sent back to the client.
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertTablets", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles insertRecords by forwarding the decoded request struct to insertRecordsAsync.
    /// </summary>
    public async global::System.Threading.Tasks.Task insertRecords_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.insertRecordsArgs args = new InternalStructs.insertRecordsArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.insertRecordsResult result = new InternalStructs.insertRecordsResult();
      try
      {
        // The service's return value is the only content of the reply body.
        result.Success = await _iAsync.insertRecordsAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertRecords", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        // The error is logged with the exception when a logger exists, and only as text on
        // standard error when it does not.
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertRecords", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles insertRecordsOfOneDevice with the shared read, invoke and respond sequence.
    /// </summary>
    public async global::System.Threading.Tasks.Task insertRecordsOfOneDevice_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.insertRecordsOfOneDeviceArgs args = new InternalStructs.insertRecordsOfOneDeviceArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.insertRecordsOfOneDeviceResult result = new InternalStructs.insertRecordsOfOneDeviceResult();
      try
      {
        // Forwards args.Req unchanged and stores the returned value as the reply's success field.
        result.Success = await _iAsync.insertRecordsOfOneDeviceAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertRecordsOfOneDevice", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        // The Exception header keeps the "insertRecordsOfOneDevice" name and seqid, so the client
        // pairs the error with this call.
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertRecordsOfOneDevice", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles insertStringRecords by forwarding the decoded request struct to
    /// insertStringRecordsAsync.
    /// </summary>
    public async global::System.Threading.Tasks.Task insertStringRecords_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.insertStringRecordsArgs args = new InternalStructs.insertStringRecordsArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.insertStringRecordsResult result = new InternalStructs.insertStringRecordsResult();
      try
      {
        // The awaited service result is written back only if no exception occurs before
        // result.WriteAsync completes.
        result.Success = await _iAsync.insertStringRecordsAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertStringRecords", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("insertStringRecords", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      // Sends the buffered response to the client.
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles testInsertTablet, which has the same request shape and response path as insertTablet
    /// but dispatches to testInsertTabletAsync.
    /// </summary>
    public async global::System.Threading.Tasks.Task testInsertTablet_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.testInsertTabletArgs args = new InternalStructs.testInsertTabletArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.testInsertTabletResult result = new InternalStructs.testInsertTabletResult();
      try
      {
        // What the test variant does with the request is decided by the service implementation.
        // This handler only forwards args.Req and returns the result.
        result.Success = await _iAsync.testInsertTabletAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertTablet", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        // Failures are logged and hidden from the client behind InternalError, just as in the
        // other handlers.
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertTablet", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles testInsertTablets, dispatching the batch request struct to testInsertTabletsAsync.
    /// </summary>
    public async global::System.Threading.Tasks.Task testInsertTablets_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.testInsertTabletsArgs args = new InternalStructs.testInsertTabletsArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.testInsertTabletsResult result = new InternalStructs.testInsertTabletsResult();
      try
      {
        // Forwards args.Req and stores the result for the Reply message.
        result.Success = await _iAsync.testInsertTabletsAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertTablets", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertTablets", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      // Ends the outgoing message before the flush, so the protocol output is complete.
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles testInsertRecord, forwarding its request struct to testInsertRecordAsync.
    /// </summary>
    public async global::System.Threading.Tasks.Task testInsertRecord_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.testInsertRecordArgs args = new InternalStructs.testInsertRecordArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.testInsertRecordResult result = new InternalStructs.testInsertRecordResult();
      try
      {
        // The decoded request is passed on unchanged, and the awaited value becomes
        // result.Success.
        result.Success = await _iAsync.testInsertRecordAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertRecord", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        // A generic InternalError goes to the client in place of the caught exception.
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertRecord", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles testInsertStringRecord with the shared read, invoke and respond sequence.
    /// </summary>
    public async global::System.Threading.Tasks.Task testInsertStringRecord_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.testInsertStringRecordArgs args = new InternalStructs.testInsertStringRecordArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.testInsertStringRecordResult result = new InternalStructs.testInsertStringRecordResult();
      try
      {
        // Dispatches to testInsertStringRecordAsync with the decoded request struct.
        result.Success = await _iAsync.testInsertStringRecordAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertStringRecord", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        throw;
      }
      catch (global::System.Exception ex)
      {
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertStringRecord", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      // The flush sends this call's response, whether it was a Reply or an Exception message.
      await oprot.Transport.FlushAsync(cancellationToken);
    }
    /// <summary>
    /// Handles testInsertRecords, forwarding its batch request struct to testInsertRecordsAsync.
    /// </summary>
    public async global::System.Threading.Tasks.Task testInsertRecords_ProcessAsync(int seqid, global::Thrift.Protocol.TProtocol iprot,
                                                                 global::Thrift.Protocol.TProtocol oprot, global::System.Threading.CancellationToken cancellationToken)
    {
      InternalStructs.testInsertRecordsArgs args = new InternalStructs.testInsertRecordsArgs();
      await args.ReadAsync(iprot, cancellationToken);
      await iprot.ReadMessageEndAsync(cancellationToken);
      InternalStructs.testInsertRecordsResult result = new InternalStructs.testInsertRecordsResult();
      try
      {
        // The service result becomes the Reply body. Any exception other than a transport
        // exception becomes an InternalError message instead.
        result.Success = await _iAsync.testInsertRecordsAsync(args.Req, cancellationToken);
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertRecords", Thrift.Protocol.Entities.TMessageType.Reply, seqid), cancellationToken);
        await result.WriteAsync(oprot, cancellationToken);
      }
      catch (Thrift.Transport.TTransportException)
      {
        // Only transport exceptions leave this handler after the arguments have been read.
        throw;
      }
      catch (global::System.Exception ex)
      {
        var errMsg = $"Error occurred in {GetType().FullName}: {ex.Message}";
        if (_logger != null)
          global::Microsoft.Extensions.Logging.LoggerExtensions.LogError(_logger, ex, errMsg);
        else
          Console.Error.WriteLine(errMsg);
        global::Thrift.TApplicationException x = new global::Thrift.TApplicationException (global::Thrift.TApplicationException.ExceptionType.InternalError," Internal error.");
        await oprot.WriteMessageBeginAsync(new Thrift.Protocol.Entities.TMessage("testInsertRecords", Thrift.Protocol.Entities.TMessageType.Exception, seqid), cancellationToken);
        await x.WriteAsync(oprot, cancellationToken);
      }
      await oprot.WriteMessageEndAsync(cancellationToken);
      // Flushes the transport so the client receives the final response.
      await oprot.Transport.FlushAsync(cancellationToken);
    }
  }
}
