using System.Threading.Tasks;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Answers one request received by the pipe server.
    /// </summary>
    public delegate Task<T_ResponseType> ProcessRequestEvent<T_RequestType, T_ResponseType>(T_RequestType request, IpcHelperLite ipcHelper);
}
