/*
 * Keeps plugin records in a list guarded by its own lock; Plugins, Find and Existing each return
 * copies, so startup and stop run outside the lock. LoadPlugins resolves every TPlugin type the
 * search returns, then starts each record of TPlugin not yet started. StopPlugins clears Started
 * before StopAsync, which lets a later load run OnStartup again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// The plugins of a client: found by type in the filtered assemblies, created through the
	/// plugin resolver, each loaded once. A stopped plugin is started again by the next load.
	/// </summary>
	public class PluginContainer<T> where T : IClientPlugin
	{
		private readonly IClient _client;
		private readonly ILogger _logger;
		private readonly IPluginResolver _pluginResolver;
		private readonly List<PluginRecord> _plugins = new List<PluginRecord>();

		public PluginContainer(IClient client, ILogger logger, string containerName, IPluginResolver pluginResolver)
		{
			_client = client;
			_logger = logger;
			ContainerName = containerName;
			_pluginResolver = pluginResolver;
		}

		public string ContainerName { get; }

		public IReadOnlyCollection<PluginRecord> Plugins
		{
			get
			{
				lock (_plugins)
				{
					// A copy, so callers can enumerate it while plugins are added or started.
					return _plugins.ToList();
				}
			}
		}

		/// <summary>
		/// The loaded plugin of type TPlugin, else the first one found; default when there is none.
		/// </summary>
		public async Task<TPlugin> LoadSinglePlugin<TPlugin>(IClient client, AssemblyFilter assemblyFilter) where TPlugin : IClientPlugin
		{
			// Find matches on the plugin instance, so any loaded record whose plugin is a TPlugin
			// is reused; the assemblies are searched only when there is none.
			var record = Find<TPlugin>().FirstOrDefault();
			if (record == null)
			{
				var type = Utils.GetTypesFromAssemblies<TPlugin>(Existing(), assemblyFilter).FirstOrDefault();
				if (type == null)
				{
					return default;
				}

				record = Add(type.Name, (IClientPlugin)_pluginResolver.Resolve(type));
			}

			// Here OnStartup gets the client argument, while LoadPlugins uses the client given to
			// the constructor.
			await StartAsync(record, client).ConfigureAwait(false);
			return (TPlugin)record.Plugin;
		}

		public async Task LoadPlugins<TPlugin>(AssemblyFilter assemblyFilter) where TPlugin : IClientPlugin
		{
			foreach (var type in Utils.GetTypesFromAssemblies<TPlugin>(Existing(), assemblyFilter).ToList())
			{
				Add(type.Name, (IClientPlugin)_pluginResolver.Resolve(type));
			}

			foreach (var record in Find<TPlugin>())
			{
				await StartAsync(record, _client).ConfigureAwait(false);
			}
		}

		public async Task StopPlugins<TPlugin>()
		{
			foreach (var record in Find<TPlugin>().Where(x => x.Started))
			{
				// Cleared before StopAsync, so even if StopAsync throws, the next load starts this
				// record again.
				record.Started = false;
				if (record.Plugin is IStoppable stoppable)
				{
					await stoppable.StopAsync().ConfigureAwait(false);
				}
			}
		}

		private List<PluginRecord> Find<TPlugin>()
		{
			lock (_plugins)
			{
				return _plugins.Where(x => x.Plugin is TPlugin).ToList();
			}
		}

		private IEnumerable<(string pluginName, object plugin)> Existing()
		{
			lock (_plugins)
			{
				return _plugins.Select(x => (x.Name, (object)x.Plugin)).ToList();
			}
		}

		private PluginRecord Add(string name, IClientPlugin plugin)
		{
			var record = new PluginRecord { Name = name, Plugin = plugin };
			lock (_plugins)
			{
				_plugins.Add(record);
			}

			_logger.LogDebug("{containerName} | {pluginName} | Plugin loaded", ContainerName, name);
			return record;
		}

		private async Task StartAsync(PluginRecord record, IClient client)
		{
			if (!record.Started)
			{
				// Set before OnStartup is awaited, so a later call made while OnStartup runs, or
				// after it throws, does not start the plugin again.
				record.Started = true;
				await record.Plugin.OnStartup(client).ConfigureAwait(false);
			}
		}
	}
}
