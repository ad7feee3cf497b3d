/*
 * Clients probe a pipe by name, or send one request object and get the reply as a caller-chosen
 * type; connectTimeout defaults to 5000 and logResponse to true. RunPipeServer passes requests to
 * a ProcessRequestEvent handler, with a pipe-creation callback.
 */
using System.Threading;
using System.Threading.Tasks;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Client and server side of a named-pipe request/response exchange.
    /// </summary>
    public interface IIpcHelperLite
    {
        bool CheckConnection(string pipeName);

        Task<bool> CheckConnectionAsync(string pipeName);

        T_ResponseType SendIpcMessage<T_ResponseType>(string pipeName, object request, int connectTimeout = 5000, bool logResponse = true);

        Task<T_ResponseType> SendIpcMessageAsync<T_ResponseType>(string pipeName, object request, CancellationToken cancellation, int connectTimeout = 5000, bool logResponse = true);

        Task RunPipeServer<T_RequestType, T_ResponseType>(string pipeName, CreatePipeEvent onCreatePipe, ProcessRequestEvent<T_RequestType, T_ResponseType> onProcessRequest, bool singleMessage, CancellationToken cancellation);
    }
}
