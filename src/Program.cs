using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Thrift;
using Thrift.Processor;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;
using Thrift.Transport.Server;

public class Program
{
  /// <summary>
  /// Serves TSIService on the port given as the first argument (9090 when none is), framed
  /// transport and binary protocol, until the process is stopped.
  /// </summary>
  public static async Task Main(string[] args)
  {
    var port = args.Length > 0 ? int.Parse(args[0]) : 9090;
    using var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
    var processor = new TSIService.AsyncProcessor(new TSIServiceHandler(), loggerFactory.CreateLogger<TSIService.AsyncProcessor>());
    // The thread pool server serves each connection on its own, so several clients can call at once.
    var server = new TThreadPoolAsyncServer(new TSingletonProcessorFactory(processor), new TServerSocketTransport(port, new TConfiguration()),
                                            new TFramedTransport.Factory(), new TFramedTransport.Factory(),
                                            new TBinaryProtocol.Factory(), new TBinaryProtocol.Factory(),
                                            new TThreadPoolAsyncServer.Configuration(), loggerFactory.CreateLogger<TThreadPoolAsyncServer>());
    loggerFactory.CreateLogger<Program>().LogInformation("Serving TSIService on port {Port}", port);
    await server.ServeAsync(CancellationToken.None);
  }
}
