/*
 * RemoteMessagePluginBase creates one handler, starts and stops it, forwards publishing and
 * registration checks to it unchanged, and hands it each Hub request's response to write back.
 */
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.Core
{
    /// <summary>
    /// One protocol's connection to the Hub: it keeps connecting until stopped and carries the
    /// messages of the remote message plugin.
    /// </summary>
    public interface IRemoteMessageHandler
    {
        HostConnectionState ConnectionState { get; }

        string ConnectionId { get; }

        /// <summary>
        /// On true, the plugin resubscribes all its kept registrations before telling its own
        /// listeners.
        /// </summary>
        event ConnectionChangedEvent ConnectionChanged;

        Task Start();

        Task StopAsync();

        SubscribeRespsonse Subscribe(SubscribeRequest request);

        Task<SubscribeRespsonse> SubscribeAsync(SubscribeRequest request);

        SubscribeRespsonse Unsubscribe(UnsubscribeRequest request);

        Task<SubscribeRespsonse> UnsubscribeAsync(UnsubscribeRequest request);

        bool IsMessageRegistered(HubMessage message);

        Task<bool> IsMessageRegisteredAsync(HubMessage message);

        Task<uint> GetMessageRegistrationMaskAsync(HubMessage message);

        Task<bool> PublishEventAsync(HubMessage message, bool waitSent = false);

        Task<HubResponse> PublishRequestAsync(HubMessage message);

        /// <summary>
        /// The plugin passes the context received with the Hub's message, and the response's Id set
        /// to that message's Id.
        /// </summary>
        Task WriteMessageStreamResponse(object context, HubResponse response);
    }
}
