using System.Threading;
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.Core
{
    public delegate Task<bool> ClientSettingsRequestNeededEvent(ClientSettingsRequest settingsRequest);

    public delegate Task<ClientSettingsResponse> GetClientSettingsResponseEvent(ClientSettingsRequest settingsRequest);

    public delegate Task ClientSettingsAvailableEvent(ClientSettings settings);

    public delegate Task<ClientSettings> LoadStoredClientSettingsEvent();

    public delegate Task ClearStoredClientSettingsEvent();

    /// <summary>
    /// Keeps a client supplied with settings: stored ones first, else asked of the host.
    /// </summary>
    public interface IClientConnectionHelper
    {
        Task StartAsync(CancellationToken cancellation);
    }
}
