/*
 * PluginContainer passes the client to each plugin's OnStartup, and RemoteMessagePluginBase uses
 * it to log Location and to run messages from the Hub locally.
 */
using System.Threading;
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// A client of the Hub: it connects to the Hub, publishes events and requests, and runs the
	/// handlers registered with it.
	/// </summary>
	public interface IClient
	{
		string Location { get; set; }

		ClientSettings Settings { get; set; }

		string ConnectionId { get; }

		HostConnectionState ConnectionState { get; }

		bool Started { get; }

		CancellationTokenSource Cancellation { get; }

		ManualResetEvent ConnectedEvent { get; }

		ManualResetEvent DisconnectedEvent { get; }

		ValidateHostEvent ValidateHost { get; set; }

		Task StartAsync(ClientSettings settings = null, AssemblyFilter assemblyFilter = null);

		bool PublishEvent(HubMessage message, bool waitSent = false);

		/// <summary>
		/// Hub messages come in here, marked Replayed, unless they are requests that match a kept
		/// Request registration.
		/// </summary>
		Task<bool> PublishEventAsync(HubMessage message, bool waitSent = false);

		HubResponse PublishRequest(HubMessage message);

		/// <summary>
		/// Reached from the Hub only for requests that match a kept Request registration; the
		/// response, with its Id set to the message's Id, goes back to the Hub.
		/// </summary>
		Task<HubResponse> PublishRequestAsync(HubMessage message);

		string RegisterHandler(IMessageRegistration registration);

		Task<string> RegisterHandlerAsync(IMessageRegistration registration);

		bool UnRegisterHandler(string subscriptionId);

		Task<bool> UnRegisterHandlerAsync(string subscriptionId);

		SubscriptionType GetMessageSubscriptionType(HubMessage message);

		Task<SubscriptionType> GetMessageSubscriptionTypeAsync(HubMessage message);
	}
}
