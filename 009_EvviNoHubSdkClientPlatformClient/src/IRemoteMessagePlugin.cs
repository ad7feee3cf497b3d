using System;
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// The plugin that carries a client's messages and subscriptions to the Hub.
	/// </summary>
	public interface IRemoteMessagePlugin : IClientPlugin
	{
		HostConnectionState ConnectionState { get; }

		string ConnectionId { get; }

		event ConnectionChangedEvent ConnectionChanged;

		/// <summary>
		/// Raised when the Hub has taken a subscription, with the condition it recorded for it.
		/// </summary>
		event Action<IMessageRegistration> OnSubscribed;

		void Subscribe(IMessageRegistration registration);

		Task SubscribeAsync(IMessageRegistration registration);

		void Unsubscribe(string id);

		Task UnsubscribeAsync(string id);

		bool IsMessageRegistered(HubMessage message);

		Task<bool> IsMessageRegisteredAsync(HubMessage message);

		Task<uint> GetMessageRegistrationMaskAsync(HubMessage message);

		Task<bool> PublishEventAsync(HubMessage message, bool waitSent = false);

		Task<HubResponse> PublishRequestAsync(HubMessage message);
	}
}
