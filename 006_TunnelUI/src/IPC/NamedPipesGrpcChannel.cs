/*
 * Builds a gRPC channel that carries HTTP/2 over a local named pipe instead of TCP. CreateChannel
 * wraps the pipe name in a private instance and gives its ConnectAsync to the HTTP handler as the
 * connect callback, so each connection the handler opens is a new pipe client stream.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Grpc.Net.Client;

namespace TunnelUI.IPC
{

    public class NamedPipesGrpcChannel
    {
        private readonly string pipeName;

        private NamedPipesGrpcChannel(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public async Task<Stream> ConnectAsync(SocketsHttpConnectionContext ctx, CancellationToken cancellationToken = default)
        {
            var clientStream = new NamedPipeClientStream(".", this.pipeName, PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.Impersonation);
            try
            {
                // Waits at most 100 ms for the pipe server; a timeout or cancellation throws, and
                // the catch disposes the stream before rethrowing.
                await clientStream.ConnectAsync(100, cancellationToken).ConfigureAwait(false);
                return clientStream;
            }
            catch
            {
                clientStream.Dispose();
                throw;
            }
        }

        public static GrpcChannel CreateChannel(string pipeName)
        {
            // Needed for HTTP/2 over the plain http address below; the switch is process-wide.
            AppContext.SetSwitch("System.Net.Http.SocketsHttpHandler.Http2UnencryptedSupport", true);
            var connectionFactory = new NamedPipesGrpcChannel(pipeName);
            var socketsHttpHandler = new StandardSocketsHttpHandler
            {
                ConnectCallback = connectionFactory.ConnectAsync
            };

            return GrpcChannel.ForAddress("http://localhost",
            new GrpcChannelOptions
            {
                HttpHandler = socketsHttpHandler
            });
        }
    }
}
