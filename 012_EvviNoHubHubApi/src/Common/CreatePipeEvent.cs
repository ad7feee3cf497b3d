using System.IO.Pipes;
using System.Threading.Tasks;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Creates a server pipe instance for the next client.
    /// </summary>
    public delegate Task<NamedPipeServerStream> CreatePipeEvent(string pipeName, IpcHelperLite ipcHelper);
}
