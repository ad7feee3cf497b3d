/*
 * Offers the settings request both blocking and awaitable, plus a generic request that sends a
 * named string payload and returns the reply as a type the caller picks.
 */
using System.Threading;
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Asks the background service for the client settings.
    /// </summary>
    public interface IClientSetup
    {
        bool RequestSettings(ClientSettingsRequest settingsRequest);

        Task<bool> RequestSettingsAsync(ClientSettingsRequest settingsRequest, CancellationToken cancellation);

        Task<T_ResponseType> SendIpcRequestAsync<T_ResponseType>(string name, string data, CancellationToken cancellation);
    }
}
