/*
 * Plugin whose OnStartup, after the base stores the client, registers its abstract Handler for
 * events whose name mask is the simple name of _RequestType; its Name appends "EventHandler" to
 * that name.
 */
using System.Threading.Tasks;

using EvviNo.Hub.Sdk.ClientPlatform.Api;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	public abstract class EventHandler<_RequestType> : ClientPluginBase, IClientPlugin
	{
		public string Name => typeof(_RequestType).Name + "EventHandler";

		public abstract Task Handler(string messageId, _RequestType message);

		public override Task OnStartup(IClient client)
		{
			base.OnStartup(client);
			return client.RegisterHandlerAsync(new EventRegistration<_RequestType>(this, typeof(_RequestType).Name, Handler));
		}
	}
}
