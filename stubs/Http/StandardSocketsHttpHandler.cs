// Stand-in for the StandardSocketsHttpHandler package (a SocketsHttpHandler for .NET Framework),
// which no registry serves here. HTTP/2 over the connection that ConnectCallback opens is not
// rebuilt: every request fails with HttpRequestException, so a gRPC call through it ends in
// RpcException (Unavailable).
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http
{
    public sealed class SocketsHttpConnectionContext
    {
    }

    public sealed class StandardSocketsHttpHandler : HttpMessageHandler
    {
        public Func<SocketsHttpConnectionContext, CancellationToken, Task<Stream>> ConnectCallback { get; set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            throw new HttpRequestException("HTTP/2 is not available to " + request.RequestUri);
        }
    }
}
