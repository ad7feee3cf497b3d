using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	public delegate Task HubEventHandler(HubMessage message);

	public delegate Task<HubResponse> HubRequestHandler(HubMessage message);

	/// <summary>
	/// A handler registered with a client, with the subscription that is sent to the Hub for it.
	/// </summary>
	public interface IMessageRegistration : IRegistrationItem
	{
		IClientPlugin Plugin { get; }

		string HandlerName { get; }

		Subscription Data { get; }
	}
}
