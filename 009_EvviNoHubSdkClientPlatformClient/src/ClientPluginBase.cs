/*
 * Base classes for plugins that keep the IClient handed to them at startup and log a debug line
 * with its location and connection id; the generic form also names itself after T, so T =
 * OrderPlugin gives Name "OrderPlugin".
 */
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	public abstract class ClientPluginBase<T>
	{
		public string Name
		{
			get;
			protected set;
		}
		public IClient Client
		{
			get;
			private set;
		}
		protected ClientPluginBase()
		{
			Name = typeof(T).Name;
		}
		public virtual Task OnStartup(IClient client)
		{
			// Overrides must call this so Client is set; a null client throws when the log reads
			// Client.Location.
			Client = client;
			Utils.Logger.LogDebug("{clientLocation} | {clientConnectionId} | {name} | {currentMethod}", Client.Location, Client.ConnectionId, Name, Utils.GetCurrentMethod(nameof(OnStartup))); ;

			return Task.CompletedTask;
		}
	}

	public abstract class ClientPluginBase
	{
		public IClient Client
		{
			get;
			private set;
		}

		public virtual Task OnStartup(IClient client)
		{
			Client = client;
			Utils.Logger.LogDebug("{clientLocation} | {clientConnectionId} | {currentMethod}", Client.Location, Client.ConnectionId, Utils.GetCurrentMethod(nameof(OnStartup))); ;
			
			return Task.CompletedTask;
		}
	}
}
