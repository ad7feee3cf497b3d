/*
 * Generic hub client base that loads plugins through a plugin container, keeps a table of local
 * message handlers, and routes published events and requests to local handlers and to a remote
 * message plugin. StartAsync settles the settings and the cancellation source, then loads the
 * default plugin, the remote handler and the client plugins. StopAsync cancels, clears the handler
 * table and stops the plugins. For top-level, non-replayed messages, publishing first sends a
 * Before notification that can end the call, then runs local handlers, then makes a remote send
 * gated by a registration mask; successful requests also get an After notification. The register,
 * unregister, lookup and dispatch paths share the handler table, and every access to it happens
 * under _handlersSync; a canceled Cancellation source marks the client as not started or stopping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using Nito.AsyncEx;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// Handler signature for ConnectionChanged; the remote message plugin's own ConnectionChanged
	/// is forwarded through it with the new connected state.
	/// </summary>
	public delegate Task ConnectionChangedEvent(bool connected);

	/// <summary>
	/// Callback shape for ValidateHost: it receives a pipe handle and a flag saying whether the
	/// assembly was validated, and answers asynchronously with a bool.
	/// </summary>
	public delegate Task<bool> ValidateHostEvent(Microsoft.Win32.SafeHandles.SafePipeHandle pipeHandle, bool assemblyValidated);

	/// <summary>
	/// _PluginType selects which client plugins LoadPlugins loads and supplies the default
	/// Location, while _RemoteMessageInterface selects the plugin used as the remote transport.
	/// </summary>
	public abstract class HubClientCore<_PluginType, _RemoteMessageInterface> : IClient, IStoppable
		where _PluginType : IClientPlugin
		where _RemoteMessageInterface : IRemoteMessagePlugin
	{
		public string Location
		{
			get => Settings.Location;
			set
			{
				// Assigning the current value is allowed even after start; only a real change
				// throws.
				if (Started && value != Settings.Location)
				{
					throw new Exception("Unable to change location once client is started");
				}

				Settings.Location = value;
				// With null, InitializeSettings keeps the settings object and only replaces a
				// canceled Cancellation source.
				InitializeSettings(null);
			}
		}

		public ClientSettings Settings
		{
			get => _settings;
			set
			{
				// Null is rejected here because InitializeSettings treats null as "keep the
				// current settings".
				if (value == null)
				{
					throw new Exception("Settings cannot be null");
				}

				InitializeSettings(value);
			}
		}

		/// <summary>
		/// Set true only at the end of a successful StartAsync and false only at the end of
		/// StopAsync; StartAsync's wait loop polls the gap between the cancel and this flag
		/// dropping.
		/// </summary>
		public bool Started { get; private set; }

		public event ConnectionChangedEvent ConnectionChanged;
		public ValidateHostEvent ValidateHost { get; set; }

		/// <summary>
		/// Null until InitializePluginContainer has created a container.
		/// </summary>
		public IReadOnlyCollection<PluginRecord> Plugins => _pluginContainer?.Plugins;

		private ClientSettings _settings;
		private readonly IPluginResolver _pluginResolver;
		private readonly ILogger _logger;
		private PluginContainer<_PluginType> _pluginContainer;
		/// <summary>
		/// Null when no remote message plugin was found; every remote path checks for null and then
		/// falls back to local-only work or a false, null or zero result.
		/// </summary>
		private IRemoteMessagePlugin _remoteHandler;
		private IDefaultPlugin _defaultPlugin;
		/// <summary>
		/// Guards _messageHandlers. Sync paths use Lock and async paths use LockAsync on the same
		/// AsyncLock. The lock is not reentrant, so the *Common helpers expect the caller to hold
		/// it and never take it themselves.
		/// </summary>
		private readonly AsyncLock _handlersSync = new AsyncLock();
		/// <summary>
		/// Keyed by registration Name, which is used as a Like pattern against message names; each
		/// list keeps Before and None registrations ahead of the others.
		/// </summary>
		private Dictionary<string, List<IMessageRegistration>> _messageHandlers { get; } = new Dictionary<string, List<IMessageRegistration>>();
		/// <summary>
		/// Cleared after the first successful start so the remote handler's events are attached
		/// only once.
		/// </summary>
		private bool _firstRun = true;

		/// <summary>
		/// StopAsync cancels it; ResetCancelationToken swaps in a fresh source on the next settings
		/// initialization. Publish, unregister and remote lookups treat a canceled source as "not
		/// started or stopping".
		/// </summary>
		public System.Threading.CancellationTokenSource Cancellation { get; private set; } = new System.Threading.CancellationTokenSource();
		public System.Threading.ManualResetEvent ConnectedEvent { get; private set; } = new System.Threading.ManualResetEvent(false);
		/// <summary>
		/// Starts signaled while ConnectedEvent starts unsignaled, matching the initial
		/// disconnected state.
		/// </summary>
		public System.Threading.ManualResetEvent DisconnectedEvent { get; private set; } = new System.Threading.ManualResetEvent(true);

		protected HubClientCore(ILogger logger, IPluginResolver pluginResolver)
		{
			if (logger == null)
			{
				throw new Exception("Utils.Logger must be set prior to instantiating HubClient.");
			}

			if (pluginResolver == null)
			{
				throw new Exception("Utils.PluginResolver must be set prior to instantiating HubClient.");
			}

			_logger = logger;
			_pluginResolver = pluginResolver;
			_settings = new ClientSettings();
			// Runs after _settings exists because SetDefaultLocation writes through the Settings
			// getter.
			SetDefaultLocation();
		}

		private void InitializeSettings(ClientSettings settings)
		{
			// Replacing settings only happens for a different non-null object; passing the same
			// instance or null falls straight through to the token reset.
			if (settings != null && _settings != settings)
			{
				if (Started)
				{
					throw new Exception("Unable to set settings once client is started. New Settings: " + settings.ObjectToJson());
				}

				// A new settings object with an empty Location inherits the current one, so
				// swapping settings keeps the existing Location unless one is supplied.
				if (Settings != null && settings.Location.IsNullOrEmpty())
				{
					settings.Location = Settings.Location;
				}

				_settings = settings;
			}

			// Runs on every call, including null settings, so a start after StopAsync gets an
			// uncanceled source.
			ResetCancelationToken();
		}

		private void SetDefaultLocation()
		{
			Settings.Location = typeof(_PluginType).Name;
			// A leading interface-style "I" is dropped: "IClientPlugin" becomes "ClientPlugin",
			// while "Item" is kept because its second character is not uppercase.
			if (Settings.Location.StartsWith("I") && Settings.Location.Length > 1 && char.IsUpper(Settings.Location[1]))
			{
				Settings.Location = Settings.Location.TrimStart('I');
			}
		}

		#region Connection Methods

		/// <summary>
		/// Reports Disconnected when no remote handler is loaded.
		/// </summary>
		public HostConnectionState ConnectionState => _remoteHandler?.ConnectionState ?? HostConnectionState.Disconnected;

		public string ConnectionId => _remoteHandler?.ConnectionId;

		private Task OnConnectionChanged(bool connected)
		{
			// Returns null when nobody subscribed; with several subscribers a multicast invoke
			// returns only the last subscriber's Task.
			return ConnectionChanged?.Invoke(connected);
		}

		#endregion

		#region Common Methods

		/// <summary>
		/// Called by the remote plugin after a subscription; it copies the Condition the remote
		/// side reports onto the local registration with the same Id. An unknown Name throws from
		/// the dictionary indexer and is logged here, since an async void method has no caller that
		/// could observe it.
		/// </summary>
		private async void OnRemoteSubscribed(IMessageRegistration registration)
		{
			try
			{
				using (await _handlersSync.LockAsync().ConfigureAwait(false))
				{
					var handlers = _messageHandlers[registration.Name];
					var handler = handlers.FirstOrDefault(x => x.Id == registration.Id);
					if (handler != null)
					{
						handler.Condition = registration.Condition;
					}
				}
			}
			catch (Exception ex)
			{
				Utils.Logger.LogError(ex, "{clientLocation} | {pluginName} | {currentMethod}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod());
			}
		}

		private void ResetCancelationToken()
		{
			// Only a canceled source is replaced, so a live token handed out earlier stays valid.
			if (Cancellation.IsCancellationRequested)
			{
				Cancellation = new System.Threading.CancellationTokenSource();
			}
		}

		#endregion

		#region Client Start/Stop Methods

		public async Task StartAsync(ClientSettings settings = null, AssemblyFilter assemblyFilter = null)
		{
			try
			{
				var retries = 0;
				// Started together with a canceled source means StopAsync is part-way through. The
				// loop polls every 50 ms and gives up on the 100th pass after 99 delays, about 5
				// s.
				while (Started && Cancellation.IsCancellationRequested)
				{
					if (++retries >= 100)
					{
						Utils.Logger.LogError("{clientLocation} | {pluginName} | Start | Timed out waiting for client to stop. Starting anyway.", Location, typeof(_PluginType).Name);
						break;
					}

					Utils.Logger.LogWarning("{clientLocation} | {pluginName} | Start | Waiting for client to stop.", Location, typeof(_PluginType).Name);
					await Task.Delay(50).ConfigureAwait(false);
				}

				// Must precede InitializePluginContainer because the new settings may name a
				// different container; it also throws if settings change while Started.
				InitializeSettings(settings);
				InitializePluginContainer();
				// A second start on a running client only loads any client plugins not yet loaded
				// and skips the default and remote setup.
				if (Started)
				{
					Utils.Logger.LogWarning("{clientLocation} | {pluginName} | Start | Already Started. Checking for new plugins.", Location, typeof(_PluginType).Name);
					await LoadPlugins<_PluginType>(assemblyFilter).ConfigureAwait(false);
					return;
				}

				// Start the default plugin
				Utils.Logger.LogDebug("{clientLocation} | {pluginName} | Start | Starting DefaultPlugin", Location, typeof(_PluginType).Name);
				// The default plugin is searched for only in the assembly containing this class.
				var defaultPluginAssemblyFilter = new AssemblyFilter
				{
					Assemblies = new[] {Assembly.GetExecutingAssembly()}
				};
				_defaultPlugin = await LoadSinglePlugin<IDefaultPlugin>(defaultPluginAssemblyFilter).ConfigureAwait(false);

				// Start the remote message handler
				Utils.Logger.LogDebug("{clientLocation} | {pluginName} | Start | Starting Remote Plugin: {remoteMessageInterfaceName}", Location, typeof(_PluginType).Name, typeof(_RemoteMessageInterface).Name);
				var remoteAssemblyFilter = new AssemblyFilter{Filters = new []
				    {
					    "EvviNo.Hub.Sdk.ClientPlatform"
				    }
				};
				// Goes to the container directly; it was already created a few lines above.
				_remoteHandler = await _pluginContainer.LoadSinglePlugin<_RemoteMessageInterface>(this, remoteAssemblyFilter).ConfigureAwait(false);
				if (_remoteHandler == null)
				{
					Utils.Logger.LogWarning("{clientLocation} | {pluginName} | Start | Remote Message Plugin Not Found", Location, typeof(_PluginType).Name);
				}
				else if (_firstRun)
				{
					_remoteHandler.ConnectionChanged += OnConnectionChanged;
					_remoteHandler.OnSubscribed += OnRemoteSubscribed;
				}

				await LoadPlugins<_PluginType>(assemblyFilter).ConfigureAwait(false);
				// Started and _firstRun change only after every load has succeeded.
				Started = true;
				_firstRun = false;
			}
			catch (Exception ex)
			{
				Utils.Logger.LogError(ex, "{clientLocation} | {pluginName} | Start", Location, typeof(_PluginType).Name);
				// StopAsync returns at once when Started is false, as on a failed first start; the
				// exception is then rethrown to the caller.
				await StopAsync().ConfigureAwait(false);
				throw;
			}

			Utils.Logger.LogDebug("{clientLocation} | {pluginName} | Startup complete", Location, typeof(_PluginType).Name);
		}

		public Task<T> LoadSinglePlugin<T>(AssemblyFilter assemblyFilter = null) where T : IClientPlugin
		{
			// Callable before StartAsync; the container is created or switched to match
			// Settings.PluginContainer first.
			InitializePluginContainer();
			return _pluginContainer.LoadSinglePlugin<T>(this, assemblyFilter);
		}

		private Task LoadPlugins<T>(AssemblyFilter assemblyFilter) where T : IClientPlugin
		{
			InitializePluginContainer();
			return _pluginContainer.LoadPlugins<T>(assemblyFilter);
		}

		private void InitializePluginContainer()
		{
			// A changed container name in Settings replaces the container with a new one on the
			// next load.
			if (_pluginContainer == null || _pluginContainer.ContainerName != Settings.PluginContainer)
			{
				_pluginContainer = new PluginContainer<_PluginType>(this, _logger, Settings.PluginContainer, _pluginResolver);
			}
		}

		public async Task StopAsync()
		{
			// Stopping twice is harmless: the second call only logs.
			if (!Started)
			{
				Utils.Logger.LogDebug("{clientLocation} | {pluginName} | Client already stopped.", Location, typeof(_PluginType).Name);
				return;
			}

			Utils.Logger.LogDebug("{clientLocation} | {pluginName} | Stopping client. Canceling: {cancellation}", Location, typeof(_PluginType).Name, Cancellation?.IsCancellationRequested);

			// The cancel and the table clear happen together under the lock, so no other path can
			// be reading or changing the table between them.
			using (await _handlersSync.LockAsync().ConfigureAwait(false))
			{
				Cancellation?.Cancel();
				_messageHandlers?.Clear();
			}

			if (_pluginContainer != null)
			{
				// Client plugins stop first, then the default plugin, then the remote message
				// plugin.
				await _pluginContainer.StopPlugins<_PluginType>().ConfigureAwait(false);
				await _pluginContainer.StopPlugins<IDefaultPlugin>().ConfigureAwait(false);
				await _pluginContainer.StopPlugins<_RemoteMessageInterface>().ConfigureAwait(false);
			}

			Utils.Logger.LogDebug("{clientLocation} | {pluginName} | Stopped", Location, typeof(_PluginType).Name);
			// Cleared last, which is what ends StartAsync's wait loop.
			Started = false;
		}

		#endregion

		#region HandlerRegistration Methods

		/// <summary>
		/// Caller must hold _handlersSync. It returns false for a null registration, missing Data
		/// or a duplicate, and true once the registration is stored.
		/// </summary>
		private bool RegisterHandlerCommon(IMessageRegistration registration)
		{
			Utils.Logger.LogDebug("{clientLocation} | {pluginName} | {currentMethod} | {registrationHandlerName} | {registrationMsgType} | {registrationName} | {registrationNotify} | Adding registration locally", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), registration?.HandlerName, registration?.MsgType, registration?.Name, registration?.Notify);

			if (registration?.Data == null)
			{
				Utils.Logger.LogWarning("{clientLocation} | {pluginName} | {currentMethod} | Registration contains no data.", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod());
				return false;
			}

			// An empty Data.Location is filled with this client's Location.
			if (registration.Data.Location.IsNullOrEmpty())
			{
				registration.Data.Location = Location;
			}

			if (!_messageHandlers.TryGetValue(registration.Name, out var registrationList))
			{
				_messageHandlers.Add(registration.Name, new List<IMessageRegistration>{registration});
				return true;
			}

			if (AlreadyRegistered(registrationList, registration))
			{
				Utils.Logger.LogWarning("{clientLocation} | {pluginName} | {currentMethod} | {registrationName} | {registrationNotify} | Unable to register. Duplicate handler.", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), registration.Name, registration.Notify);
				return false;
			}

			// Order matters because dispatch walks lists front to back. With list [A(After)],
			// adding B(Before) gives [B, A] and then adding C(None) gives [C, B, A].
			switch (registration.Notify)
			{
				case NotifyType.Before:
				case NotifyType.None:
					registrationList.Insert(0, registration);
					break;
				default:
					registrationList.Add(registration);
					break;
			}

			return true;
		}

		/// <summary>
		/// Candidates come from Matches, then handler delegates are compared. Delegates are equal
		/// when they point to the same method on the same target, so registering the same instance
		/// method twice is a duplicate, while a delegate to another method is not.
		/// </summary>
		private bool AlreadyRegistered(IList<IMessageRegistration> registrations, IMessageRegistration registration)
		{
			var list = registrations.Where(x => x.Matches(registration));

			foreach (var item in list)
			{
				// A duplicate has the stored item's handler type and the same handler.
				var evtRegistration = item as MessageRegistration<HubEventHandler>;
				if (evtRegistration != null)
				{
					if ((registration as MessageRegistration<HubEventHandler>)?.Handler == evtRegistration.Handler)
					{
						return true;
					}
					// A stored event registration that did not match moves on to the next
					// candidate without the request check.
					continue;
				}

				var reqRegistration = item as MessageRegistration<HubRequestHandler>;
				if (reqRegistration != null)
				{
					if ((registration as MessageRegistration<HubRequestHandler>)?.Handler == reqRegistration.Handler)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the registration Id, or null when the local table refused it. The remote
		/// subscribe runs after the lock is released; its exceptions are logged and rethrown.
		/// </summary>
		public string RegisterHandler(IMessageRegistration registration)
		{
			using (_handlersSync.Lock())
			{
				if (RegisterHandlerCommon(registration) == false)
				{
					return null;
				}
			}

			if (_remoteHandler != null)
			{
				try
				{
					_remoteHandler.Subscribe(registration);
				}
				catch (Exception ex)
				{
					Utils.Logger.LogError(ex, "{clientLocation} | {pluginName} | {methodName}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod());
					throw;
				}
			}

			return registration.Id;
		}

		/// <summary>
		/// Async twin of RegisterHandler with the same result and failure rules.
		/// </summary>
		public async Task<string> RegisterHandlerAsync(IMessageRegistration registration)
		{
			using (await _handlersSync.LockAsync().ConfigureAwait(false))
			{
				if (RegisterHandlerCommon(registration) == false)
				{
					return null;
				}
			}

			if (_remoteHandler != null)
			{
				try
				{
					await _remoteHandler.SubscribeAsync(registration).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Utils.Logger.LogError(ex, "{clientLocation} | {pluginName} | {methodName}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod());
					throw;
				}
			}

			return registration.Id;
		}

		#endregion

		#region HandlerUnirgistration Methods

		/// <summary>
		/// Caller must hold _handlersSync. It removes the first registration whose Id matches and
		/// drops the name key once its list is empty.
		/// </summary>
		private void UnRegisterHandlerCommon(string id)
		{
			Utils.Logger.LogDebug("{clientLocation} | {pluginName} | {currentMethod} | {id}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), id);

			// While stopping or stopped the table is left unchanged.
			if (Cancellation.IsCancellationRequested)
			{
				Utils.Logger.LogWarning("{clientLocation} | {pluginName} | {currentMethod} | Not started or stopping client", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod());
				return;
			}

			foreach (var keyValuePair in _messageHandlers)
			{
				var registration = keyValuePair.Value.FirstOrDefault(x => x.Id == id);
				if (registration == null)
				{
					continue;
				}

				keyValuePair.Value.Remove(registration);

				if (keyValuePair.Value.Any())
				{
					// The loop ends right after a removal because the dictionary may have been
					// changed, and enumerating on would throw.
					break;
				}

				_messageHandlers.Remove(keyValuePair.Key);
				break;
			}
		}

		/// <summary>
		/// Returns true whether or not the Id was found locally; the remote unsubscribe is sent
		/// whenever a remote handler exists.
		/// </summary>
		public bool UnRegisterHandler(string subscriptionId)
		{
			using (_handlersSync.Lock())
			{
				UnRegisterHandlerCommon(subscriptionId);
			}

			if (_remoteHandler != null)
			{
				_remoteHandler.Unsubscribe(subscriptionId);
			}

			return true;
		}

		/// <summary>
		/// Async twin of UnRegisterHandler with the same always-true result.
		/// </summary>
		public async Task<bool> UnRegisterHandlerAsync(string subscriptionId)
		{
			using (await _handlersSync.LockAsync().ConfigureAwait(false))
			{
				UnRegisterHandlerCommon(subscriptionId);
			}

			if (_remoteHandler != null)
			{
				await _remoteHandler.UnsubscribeAsync(subscriptionId).ConfigureAwait(false);
			}

			return true;
		}

		#endregion

		#region Management Methods

		/// <summary>
		/// Remote and local give LocalAndRemote, remote only gives RemoteOnly, local only gives
		/// LocalOnly, and neither gives NotRegistered.
		/// </summary>
		public SubscriptionType GetMessageSubscriptionType(HubMessage message)
		{
			if (IsMessageRegisteredRemotely(message))
			{
				return IsMessageRegisteredLocally(message) ? SubscriptionType.LocalAndRemote : SubscriptionType.RemoteOnly;
			}

			return IsMessageRegisteredLocally(message) ? SubscriptionType.LocalOnly : SubscriptionType.NotRegistered;
		}

		public async Task<SubscriptionType> GetMessageSubscriptionTypeAsync(HubMessage message)
		{
			if (await IsMessageRegisteredRemotelyAsync(message).ConfigureAwait(false))
			{
				return await IsMessageRegisteredLocallyAsync(message).ConfigureAwait(false) ? SubscriptionType.LocalAndRemote : SubscriptionType.RemoteOnly;
			}

			return await IsMessageRegisteredLocallyAsync(message).ConfigureAwait(false) ? SubscriptionType.LocalOnly : SubscriptionType.NotRegistered;
		}

		private bool IsMessageRegisteredLocallyCommon(HubMessage message)
		{
			// A message counts as local when some key pattern is Like its name and some
			// registration under that key Matches it.
			return _messageHandlers
				.Where(x => message.Name.Like(x.Key))
				.Any(registration => registration.Value.Any(x => x.Matches(message, true)));
		}

		private bool IsMessageRegisteredLocally(HubMessage message)
		{
			using (_handlersSync.Lock())
			{
				return IsMessageRegisteredLocallyCommon(message);
			}
		}

		private async Task<bool> IsMessageRegisteredLocallyAsync(HubMessage message)
		{
			using (await _handlersSync.LockAsync().ConfigureAwait(false))
			{
				return IsMessageRegisteredLocallyCommon(message);
			}
		}

		private bool IsMessageRegisteredRemotely(HubMessage message)
		{
			// Without a remote handler, or while stopping, the answer is false rather than an
			// exception.
			if (_remoteHandler == null || Cancellation.IsCancellationRequested)
			{
				Utils.Logger.LogWarning("{clientLocation} | {pluginName} | {currentMethod} | Not started or stopping client", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod());
				return false;
			}

			return _remoteHandler.IsMessageRegistered(CreateRegistrationLookupStub(message));
		}

		private Task<bool> IsMessageRegisteredRemotelyAsync(HubMessage message)
		{
			if (_remoteHandler == null || Cancellation.IsCancellationRequested)
			{
				Utils.Logger.LogWarning("{clientLocation} | {pluginName} | {currentMethod} | Not started or stopping client", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod());
				return Task.FromResult(false);
			}

			return _remoteHandler.IsMessageRegisteredAsync(CreateRegistrationLookupStub(message));
		}

		private Task<uint> GetMessageRegistrationMaskAsync(HubMessage message)
		{
			if (_remoteHandler == null || Cancellation.IsCancellationRequested)
			{
				Utils.Logger.LogWarning("{clientLocation} | {pluginName} | {currentMethod} | Not started or stopping client", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod());
				// Zero is returned as the mask when no remote answer is possible.
				return Task.FromResult(0U);
			}

			return _remoteHandler.GetMessageRegistrationMaskAsync(CreateRegistrationLookupStub(message));
		}

		/// <summary>
		/// Only Id, Name, Destination and Notify are copied, so the caller's message is never
		/// changed by a lookup. A missing Id is replaced with a new ObjectId string.
		/// </summary>
		private HubMessage CreateRegistrationLookupStub(HubMessage message)
		{
			return new HubMessage
			{
				Id = message.Id.IsNullOrEmpty() ? ObjectId.GenerateNewId().ToString() : message.Id,
				Name = message.Name,
				Destination = message.Destination,
				Notify = message.Notify
			};

		}

		#endregion

		#region Send Remote Methods

		// Responsible for transporting an event message to remote recepients
		private Task<bool> _SendRemoteEventAsync(HubMessage message, bool waitSent)
		{
			if (_remoteHandler == null)
			{
				return Task.FromResult(false);
			}

			// Source and Wait are written onto the caller's message itself and remain set after
			// the call.
			message.Source = Location;
			message.Wait = false;
			return _remoteHandler.PublishEventAsync(message, waitSent);
		}

		private Task<HubResponse> SendRemoteRequestAsync(HubMessage message)
		{
			if (_remoteHandler == null)
			{
				// A null response, not an error, when there is no remote handler.
				return Task.FromResult((HubResponse)null);
			}

			message.Source = Location;
			// Wait true asks the remote side to return a response.
			message.Wait = true;
			return _remoteHandler.PublishRequestAsync(message);
		}

		#endregion

		#region Invoke Handler Methods

		/// <summary>
		/// Never throws to its caller: handler exceptions are logged as warnings. A request handler
		/// registered for an event still runs, but its response is discarded.
		/// </summary>
		private async Task HandleEventMessage(IMessageRegistration handler, HubMessage message)
		{
			// Read once per call so the start and end log lines agree.
			var logHandlerCalls = Utils.Context["logHandlerCalls"].ValueOrDefault<bool>();
			try
			{
				if (logHandlerCalls)
				{
					Utils.Logger.LogDebug("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | Calling handler | {handlerPluginName} | {handlerMsgType}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, handler.Plugin.Name, handler.MsgType);
				}

				var evtRegistration = handler as MessageRegistration<HubEventHandler>;
				if (evtRegistration != null)
				{
					await evtRegistration.Handler(message).ConfigureAwait(false);
					return;
				}

				var reqRegistration = handler as MessageRegistration<HubRequestHandler>;
				if (reqRegistration != null)
				{
					Utils.Logger.LogWarning("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | {handlerPluginName} | being handled as request message. Response will be ignored.", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, handler.Plugin.Name);
					await reqRegistration.Handler(message).ConfigureAwait(false);
					return;
				}

				Utils.Logger.LogError("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | {handlerPluginName} | Unknown Registration Type", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, handler.Plugin.Name);
			}
			catch (Exception ex)
			{
				Utils.Logger.LogWarning(ex, "{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} |{handlerPluginName}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, handler.Plugin.Name);
			}
			finally
			{
				if (logHandlerCalls)
				{
					Utils.Logger.LogDebug("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | Handler Done | {handlerPluginName}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, handler.Plugin.Name);
				}
			}
		}

		/// <summary>
		/// Result rules: a request handler's own response; null for an event handler; an Error
		/// response for any other registration type; a BadRequest response carrying the exception
		/// message when the handler throws.
		/// </summary>
		private async Task<HubResponse> HandleRequestMessage(IMessageRegistration handler, HubMessage message)
		{
			try
			{
				Utils.Logger.LogDebug("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | Calling handler | {handlerPluginName} | {handlerMsgType}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, handler.Plugin.Name, handler.MsgType);

				var reqRegistration = handler as MessageRegistration<HubRequestHandler>;
				if (reqRegistration != null)
				{
					return await reqRegistration.Handler(message).ConfigureAwait(false);
				}

				var evtRegistration = handler as MessageRegistration<HubEventHandler>;
				if (evtRegistration != null)
				{
					Utils.Logger.LogWarning("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | {handlerPluginName} | being handled as event message. Response will be null.", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, handler.Plugin.Name);
					await evtRegistration.Handler(message).ConfigureAwait(false);
					return null;
				}

				return new HubResponse
				{
					Id = message.Id,
					Status = MessageStatus.Error,
					ErrorMessage = "Wrong message registration type."
				};
			}
			catch (Exception ex)
			{
				Utils.Logger.LogError(ex, "{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | {handlerPluginName}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, handler.Plugin.Name);
				return new HubResponse
				{
					Id = message.Id,
					Status = MessageStatus.BadRequest,
					ErrorMessage = ex.Message
				};
			}
			finally
			{
				Utils.Logger.LogDebug("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | Handler Done | {handlerPluginName}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, handler.Plugin.Name);
			}
		}

		private List<IMessageRegistration> _PopulateHandlerListCommon(HubMessage message)
		{
			var handlerList = new List<IMessageRegistration>();
			// The matches are copied into a new list so dispatch can run outside the lock,
			// unaffected by later register or unregister calls.
			foreach (var keyValuePair in from x in _messageHandlers where message.Name.Like(x.Key) select x)
			{
				foreach (var registration in from x in keyValuePair.Value where x.Matches(message, true) select x)
				{
					handlerList.Add(registration);
				}
			}

			var logHandlerCalls = Utils.Context["logHandlerCalls"].ValueOrDefault<bool>();
			if (logHandlerCalls)
			{
				Utils.Logger.LogDebug("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | Handlers found: {handlerListCount}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, handlerList.Count);
			}

			return handlerList;
		}

		private async Task<List<IMessageRegistration>> PopulateHandlerListAsync(HubMessage message)
		{
			using (await _handlersSync.LockAsync().ConfigureAwait(false))
			{
				return _PopulateHandlerListCommon(message);
			}
		}

		#endregion

		#region Publish Notification Methods

		/// <summary>
		/// Sends one notification phase (Before or After) for a top-level message and collects its
		/// outcome in a ResponseContext seeded with the known mask. Any exception, including a
		/// connection failure, becomes an Error response holding the full exception text.
		/// </summary>
		private async Task<ResponseContext> HandleNotificationAsync(HubMessage message, NotifyType notifyType, uint? messageRegistrationMask)
		{
			var responseContext = new ResponseContext(messageRegistrationMask);
			try
			{
				// Only top-level messages (Notify None) may be turned into notifications.
				if (message.Notify != NotifyType.None)
				{
					throw new ArgumentException("Invalid notify type.");
				}

				// The notification is a copy, so the caller's message keeps Notify None.
				var notification = new HubMessage(message) { Notify = notifyType };

				// Local handlers see the notification only when the message has no destination or
				// is addressed to this client.
				if (message.Destination.IsNullOrEmpty() || message.Destination == Location)
				{
					if (notifyType == NotifyType.Before)
					{
						responseContext.Response = await ExecuteRequestHandlerListAsync(notification).ConfigureAwait(false);
						// A Done answer from a local Before handler ends the phase here, and no
						// remote Before is sent.
						if (responseContext.Response.IsDone())
						{
							return responseContext;
						}
					}
					else
					{
						await ExecuteEventHandlerListAsync(notification).ConfigureAwait(false);
					}
				}

				// Runs after local handling, including when a local Before handler gave a response
				// that was not Done.
				await HandleRemoteNotificationAsync(responseContext, notification, notifyType, messageRegistrationMask).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				responseContext.Response = new HubResponse
				{
					Id = message.Id,
					Status = MessageStatus.Error,
					ErrorMessage = ex.ToString()
				};
			}

			return responseContext;
		}

		private async Task HandleRemoteNotificationAsync(ResponseContext responseContext, HubMessage notification, NotifyType notifyType, uint? messageRegistrationMask)
		{
			// Nothing goes remote for a message addressed to this client.
			if (notification.Destination != Location)
			{
				// A mask passed in, as for the After phase of a request, is reused instead of
				// being fetched again.
				if (messageRegistrationMask == null)
				{
					responseContext.MessageRegistrationMask = await GetMessageRegistrationMaskAsync(notification).ConfigureAwait(false);
					if (responseContext.IsError())
					{
						Utils.Logger.LogWarning("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | {messageStatus} | {messageDestination} | Could not retreive registration mask.", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), notification.Name, notification.Notify, notification.Id, notification.Status, notification.Destination);
						// Surfaces as an Error response through the catch in
						// HandleNotificationAsync.
						throw new ConnectionFailedException("Host Offline");
					}
				}

				// The mask decides whether any remote party registered for this phase.
				if (responseContext.CheckRemoteRegistrationMask(notifyType))
				{
					if (notifyType == NotifyType.Before)
					{
						// A remote Before answer replaces any response from local handlers.
						responseContext.Response = await SendRemoteRequestAsync(notification).ConfigureAwait(false);
					}
					else
					{
						// After notifications are sent without waiting for delivery.
						await _SendRemoteEventAsync(notification, false).ConfigureAwait(false);
					}
				}
			}
		}

		#endregion

		#region Publish Methods

		public bool PublishEvent(HubMessage message, bool waitSent = false)
		{
			// We want this call to be synchronous, so we don't use await
			return PublishEventAsync(message, waitSent).ConfigureAwait(false).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Returns false on any exception, on a Before error or on a Done Before response that is
		/// not Success. Otherwise it returns the remote send result, or true when nothing was sent
		/// remotely.
		/// </summary>
		public async Task<bool> PublishEventAsync(HubMessage message, bool waitSent = false)
		{
			if (string.IsNullOrEmpty(message.Id))
			{
				// Generated before logging so every log line for this event carries the same Id.
				message.Id = ObjectId.GenerateNewId().ToString();
			}

			// Log event
			Utils.Logger.LogDebug("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | {messageStatus} | {messageDestination} | wait:{waitSent}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, message.Status, message.Destination, waitSent);
			try
			{
				message.Wait = false;
				if (Cancellation.IsCancellationRequested)
				{
					throw new Exception("Not Started or Stopping");
				}

				// Runs before the cache check and routing, which rely on what it fills in.
				message.NameToProperties();

				ResponseContext responseContext = null;
				// Cache messages skip notifications and local handlers and go straight to the
				// remote check.
				if (!message.IsCacheMessage())
				{
					// Handle notification and execute local event registrations
					(responseContext, var result) = await HandleEventNotificationAndLocalRegistrationsAsync(message).ConfigureAwait(false);
					// A value here means the Before phase decided the outcome.
					if (result.HasValue)
					{
						return result.Value;
					}
				}

				// Short circuit check for message destinted to this instance
				if (responseContext.CheckRemoteRegistrationMask(NotifyType.None) || message.IsCacheMessage())
				{
					// A remote send requires the mask to allow plain events or the message to be a
					// cache message, and a destination other than this client.
					if (message.Destination != Location)
					{

						return await _SendRemoteEventAsync(message, waitSent).ConfigureAwait(false);
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				// Failures are logged and reported as false, never thrown.
				Utils.Logger.LogError(ex, "{clientLocation} | {pluginName} | PublishEvent | {messageName} | {messageNotify} | {messageId}", Location, typeof(_PluginType).Name, message.Name, message.Notify, message.Id);
				return false;
			}
		}

		/// <summary>
		/// The second item is null when publishing should continue, or true or false when the
		/// Before phase has already decided the result.
		/// </summary>
		private async Task<(ResponseContext, bool?)> HandleEventNotificationAndLocalRegistrationsAsync(HubMessage message)
		{
			ResponseContext responseContext = null;

			// Replayed messages and messages that are already notifications skip the Before phase.
			if (message.Status != MessageStatus.Replayed && message.Notify == NotifyType.None)
			{
				// Handle Pre notification, this allows us to cancel the event and is called before the synchronous call returns
				responseContext = await HandleNotificationAsync(message, NotifyType.Before, null).ConfigureAwait(false);
				if (responseContext.IsError())
				{
					// A Before error cancels the event and reports false.
					return (responseContext, false);
				}

				if (responseContext.Response.IsDone())
				{
					// A Done Before response ends the event here. The result is true only when its
					// status is Success.
					return (responseContext, responseContext.Response.Status == MessageStatus.Success);
				}
			}

			// Local handlers start only after the Before phase has let the event through.
			if (OkToHandleRegistrations(message))
			{
				await ExecuteEventHandlerListAsync(message).ConfigureAwait(false);
			}

			return (responseContext, null);
		}

		/// <summary>
		/// The second item is true when the caller should return the context's response at once: a
		/// Before error or a Done Before response.
		/// </summary>
		private async Task<(ResponseContext, bool)> HandleRequestNotificationAndLocalRegistrationsAsync(HubMessage message)
		{
			ResponseContext responseContext = null;

			if (message.Status != MessageStatus.Replayed && message.Notify == NotifyType.None)
			{
				// Handle Pre notification, this allows us to cancel the event and is called before the synchronous call returns
				responseContext = await HandleNotificationAsync(message, NotifyType.Before, null).ConfigureAwait(false);
				if (responseContext.IsError() || responseContext.Response.IsDone())
				{
					// The Before response, or the error response, becomes the request's answer.
					return (responseContext, true);
				}
			}

			// Invoke handlers
			if (OkToHandleRegistrations(message))
			{
				if (responseContext == null)
				{
					responseContext = new ResponseContext();
				}

				// Stays null when no local handler matched, which later lets the remote send or
				// the default Complete response fill it in.
				responseContext.Response = await ExecuteRequestHandlerListAsync(message).ConfigureAwait(false);
			}

			return (responseContext, false);
		}

		public HubResponse PublishRequest(HubMessage message)
		{
			// We want this call to be synchronous, so we don't use await
			return PublishRequestAsync(message).ConfigureAwait(false).GetAwaiter().GetResult();
		}

		public async Task<HubResponse> PublishRequestAsync(HubMessage message)
		{
			if (string.IsNullOrEmpty(message.Id))
			{
				message.Id = ObjectId.GenerateNewId().ToString();
			}

			// Log Request
			Utils.Logger.LogDebug("{clientLocation} | {pluginName} | PublishRequestAsync | {messageName} | {messageNotify} | {messageId} | {messageDestination} | {messageStatus}", Location, typeof(_PluginType).Name, message.Name, message.Notify, message.Id, message.Destination, message.Status);

			// Force wait to true to guarantee we get back a response.
			message.Wait = true;

			ResponseContext responseContext = null;
			try
			{
				// Throws into the catch below, so a stopped client answers with an Error response.
				if (Cancellation.IsCancellationRequested)
				{
					throw new Exception("Not Started or Stopping");
				}

				message.NameToProperties();

				// Cache messages skip notifications and local handlers.
				if (!message.IsCacheMessage())
				{
					// Handle notification and execute local request registrations
					(responseContext, var shortCircuit) = await HandleRequestNotificationAndLocalRegistrationsAsync(message).ConfigureAwait(false);
					if (shortCircuit)
					{
						return responseContext?.Response;
					}
				}

				// Sent remotely when local handling left no Done response and the mask allows
				// plain requests, or when there was no context at all.
				if (OkToSendRemoteRequestMessage(message, responseContext))
				{
					if (responseContext == null)
					{
						responseContext = new ResponseContext();
					}

					// The remote answer replaces any local response that was not Done.
					responseContext.Response = await SendRemoteRequestAsync(message).ConfigureAwait(false);
				}

				// No local or remote answer becomes a plain Complete response for this message Id.
				if (responseContext?.Response == null)
				{
					if (responseContext == null)
					{
						responseContext = new ResponseContext();
					}

					responseContext.Response = new HubResponse
					{
						Id = message.Id,
						Status = MessageStatus.Complete
					};
				}
				else if (OkToSendNotifyComplete(message, responseContext))
				{
					// Reuses the mask learned during the Before phase for the After notification;
					// the notification's own outcome is not returned.
					await HandleNotificationAsync(message, NotifyType.After, responseContext.MessageRegistrationMask).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				// Any exception becomes an Error response with just the exception message.
				if (responseContext == null)
				{
					responseContext = new ResponseContext();
				}

				responseContext.Response = new HubResponse
				{
					Id = message.Id,
					Status = MessageStatus.Error,
					ErrorMessage = ex.Message
				};
			}

			return responseContext?.Response;
		}

		/// <summary>
		/// Each matching handler runs on the thread pool and the combined task goes to Forget
		/// rather than being awaited, so the call returns once the handlers are queued.
		/// </summary>
		private async Task ExecuteEventHandlerListAsync(HubMessage message)
		{
			var handlerList = await PopulateHandlerListAsync(message).ConfigureAwait(false);

			var tasks = new List<Task>();
			foreach (var handler in handlerList)
			{
				tasks.Add(Task.Run(() => HandleEventMessage(handler, message)));
			}

			Task.WhenAll(tasks).Forget(true);
		}

		private async Task<HubResponse> ExecuteRequestHandlerListAsync(HubMessage message)
		{
			HubResponse response = null;
			var handlerList = await PopulateHandlerListAsync(message).ConfigureAwait(false);
			foreach (var handler in handlerList)
			{
				// Handlers run one at a time in list order, so Before and None registrations
				// answer first. The first Done response stops the loop; otherwise the last
				// handler's response is returned, or null when no handler matched.
				response = await HandleRequestMessage(handler, message).ConfigureAwait(false);
				if (response.IsDone())
				{
					Utils.Logger.LogDebug("{clientLocation} | {pluginName} | {currentMethod} | {messageName} | {messageNotify} | {messageId} | {messageStatus} | {messageDestination} | Handler \"{handlerName}\" completed request with status: {responseContextResponseStatus}", Location, typeof(_PluginType).Name, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id, message.Status, message.Destination, handler.Name, response.Status);
					break;
				}
			}

			return response;
		}

		// ReSharper disable once InconsistentNaming
		private bool OkToHandleRegistrations(HubMessage message)
		{
			// Replayed messages are always handled locally; others only when undirected or
			// addressed to this client.
			return message.Status == MessageStatus.Replayed || string.IsNullOrEmpty(message.Destination) || message.Destination == Location;
		}

		private bool OkToSendNotifyComplete(HubMessage message, ResponseContext responseContext)
		{
			// The After notification goes out only for a top-level request (Notify None) that
			// ended with status Success and came from this client or no source. Cache messages never
			// get one.
			return message.Notify == NotifyType.None && responseContext != null && responseContext.Response.Status == MessageStatus.Success && (string.IsNullOrEmpty(message.Source) || message.Source == Location) && !message.IsCacheMessage();
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||: no context means send. Otherwise all three tests must
		/// pass; for example, a mask allowing None, no Done response and a foreign destination
		/// sends, but a Done local response does not.
		/// </summary>
		private bool OkToSendRemoteRequestMessage(HubMessage message, ResponseContext responseContext)
		{
			// If the ResponseContext has a value and the response is Done, we want to short circuit the return
			return responseContext == null || responseContext.CheckRemoteRegistrationMask(NotifyType.None) && (responseContext.Response == null || !responseContext.Response.IsDone()) && message.Destination != Location;
		}

		#endregion
	}
}
