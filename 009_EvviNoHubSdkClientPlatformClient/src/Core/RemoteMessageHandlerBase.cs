/*
 * Keeps a client connected to its host over one protocol and retries after every drop or failure,
 * leaving transport details to derived classes. Start runs ConnectionHandler on a background task.
 * Each pass of that loop builds a fresh context, waits for protocol settings and calls the virtual
 * hooks in a fixed order around SendConnectMessageAsync. It then waits out a state-dependent delay
 * before the next pass. ConnectionId, ConnectionState, the client's ConnectedEvent and
 * DisconnectedEvent, and the Cancellation source are shared between the loop, SetConnectionState
 * and StopAsync. _client and an override of CreateConnectionHandlerContext must exist before
 * Start, since both are dereferenced without checks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using static EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.Utils;
using static EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.WaitHandleExtensions;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.Security;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.Core
{
    /// <summary>
    /// Common remote messsaging functionality including connecting, receiving responses, registering event handlers applicaiton a delayed retry pattern.
    /// </summary>
    public abstract class RemoteMessageHandlerBase : IRemoteMessageHandler
    {
        /// <summary>
        /// Registration entry persistent state.
        /// </summary>
        protected class RegistrationEntry : MessageRegistration
        {
            /// <summary>
            /// Whether this registration has been subscribed to the host.
            /// </summary>
            public bool Subscribed { get; set; }
            /// <summary>
            /// Whether this registration has changed and needs to be written to the host.
            /// </summary>
            public bool Dirty { get; set; }

            /// <summary>
            /// Builds an entry from a registration and marks it Dirty, so it is treated as changed
            /// and not yet written to the host.
            /// </summary>
            public RegistrationEntry(IMessageRegistration messageRegistration) : base(messageRegistration)
            {
                // Assigned after the base constructor runs, so the entry keeps a freshly generated
                // ObjectId string, even when two entries are built from the same registration.
                this.Id = ObjectId.GenerateNewId().ToString();
                this.Dirty = true;
            }
        }

        /// <summary>
        /// Plain backing-field access: setting this directly skips the event signalling, connection
        /// cancellation and ConnectionChanged notification that SetConnectionState performs.
        /// </summary>
        public HostConnectionState ConnectionState
        {
            get { return _connectionState; }
            set { _connectionState = value; }
        }
        public ManualResetEvent ConnectedEvent { get; } = new ManualResetEvent(false);
        protected RemoteMessagePluginBase _remotePlugin;
        /// <summary>
        /// Static, so one value covers every handler, in milliseconds. RetryDelayAsync uses it only
        /// after a ProcessRejected outcome, giving 4000 ms by default against 1000 ms for other
        /// states.
        /// </summary>
        public static int RejectedConnectionInterval { get; set; } = 4000;     // Client connections rejected by a server will use this retyr interval.
        public bool Started { get; set; } = false;
        /// <summary>
        /// Start checks this task's IsCompleted so that a second connection loop is not launched
        /// while one is still running, and WaitForStopAsync awaits it.
        /// </summary>
        protected Task _connectionHandlerTask;        // ConnectionHandler for this protocol 
        /// <summary>
        /// Ten seconds. When a failed attempt has no connection id, CommonExceptionHandler runs at
        /// most once per this interval.
        /// </summary>
        protected static readonly TimeSpan ConnectionLogInterval = new TimeSpan(0, 0, 10);
        private HostConnectionState _connectionState;

        /// <summary>
        /// Per-protocol cancellation source. StopAsync and SetConnectionState (on leaving
        /// Connected) cancel it, and WaitForStopAsync reads it to decide whether to wait for the
        /// loop to finish.
        /// </summary>
        public abstract CancellationTokenSource Cancellation { get; }
        public abstract IpcProtocol Protocol { get; }

        protected RemoteMessageHandlerBase(RemoteMessagePluginBase remotePlugin)
        {
            _remotePlugin = remotePlugin;
        }
        public string ConnectionId { get; set; }
        /// <summary>
        /// Supplies location, settings, cancellation and the connected/disconnected events to every
        /// method here. It is not set by the constructor, so it must be assigned before Start.
        /// </summary>
        protected IClient _client;
        /// <summary>
        /// Set to true at the end of every connect attempt that reaches the state update, including
        /// failed ones.
        /// </summary>
        protected bool _initialized = false;
        /// <summary>
        /// Polled by WaitForSettings: the connection loop cannot send a connect request until this
        /// turns true.
        /// </summary>
        protected abstract bool HasProtocolSettings { get; }

        /// <summary>
        /// Send that message event to the client and register with Hub if needed
        /// </summary>
        /// <param name="context"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        protected abstract Task<ConnectResponse> SendConnectMessageAsync(ConnectRequest request, IConnectionHandlerContext context);
        public abstract SubscribeRespsonse Subscribe(SubscribeRequest request);
        public abstract Task<SubscribeRespsonse> SubscribeAsync(object context, SubscribeRequest request);
        public abstract Task<SubscribeRespsonse> SubscribeAsync(SubscribeRequest request);
        public abstract SubscribeRespsonse Unsubscribe(UnsubscribeRequest request);
        public abstract Task<SubscribeRespsonse> UnsubscribeAsync(UnsubscribeRequest request);
        public abstract bool IsMessageRegistered(HubMessage message);
        public abstract Task<bool> IsMessageRegisteredAsync(HubMessage message);
        public abstract Task<uint> GetMessageRegistrationMaskAsync(HubMessage message);
        public abstract Task<bool> PublishEventAsync(HubMessage message, bool waitSent = false);
        public abstract HubResponse PublishRequest(HubMessage message);
        public abstract Task<HubResponse> PublishRequestAsync(HubMessage message);
        public abstract Task WriteMessageStreamResponse(object context, HubResponse response);
        /// <summary>
        /// Raised by SetConnectionState on every actual state change, with true only when the new
        /// state is Connected.
        /// </summary>
        public event ConnectionChangedEvent ConnectionChanged;
        /// <summary>
        /// Counts attempts that got past the disconnect wait. Both a successful connect and
        /// SetConnectionState(Connected) reset it to 0.
        /// </summary>
        public int ConnectionAttempts { get; protected set; } = 0;

        /// <summary>
        /// Returns once the loop is scheduled, not once connected. Exceptions are logged and never
        /// rethrown to the caller.
        /// </summary>
        public virtual async Task Start()
        {
            try
            {
                // A client that is already stopping never starts a loop.
                if (_client.Cancellation.IsCancellationRequested)
                {
                    Logger.LogDebug("{clientLocation} | {protocol} | {currentMethod} | Client is stopping.", _client.Location, this.Protocol, GetCurrentMethod());
                    return;
                }
                // The null-conditional comparison is false for a null task, so a first Start skips
                // this block.
                if (this.Started || _connectionHandlerTask?.IsCompleted == false)
                {
                    Logger.LogDebug("{clientLocation} | {protocol} | Already started. Checking for stopping.", _client.Location, this.Protocol);
                    // WaitForStopAsync waits for the old loop only when this protocol's
                    // cancellation was requested. It returns false if the whole client is
                    // stopping.
                    bool startAllowed = await WaitForStopAsync().ConfigureAwait(false);
                    if (!startAllowed) return;
                    // The previous loop is still running and was not asked to stop, so it keeps
                    // serving and no second loop is started.
                    if (_connectionHandlerTask?.IsCompleted == false) return;
                }

                Logger.Log(GetLogLevel(), "{clientLocation} | {protocol} | {currentMethod} | Start", _client.Location, this.Protocol, GetCurrentMethod());
                this.Started = true;

                // The client token only stops the delegate from starting if cancellation was
                // already requested. Once running, ConnectionHandler checks cancellation itself.
                _connectionHandlerTask = Task.Run(async () =>
                {
                    try
                    {
                        await ConnectionHandler().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "{clientLocation} | {connectionId} | {protocol} | {currentMethod}", _client.Location, ConnectionId, this.Protocol, GetCurrentMethod());
                    }
                    // Reset on both normal and faulted exit, so a later Start can launch a new
                    // loop.
                    this.Started = false;
                    Logger.LogDebug("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Exiting ConnectionHandler", _client.Location, ConnectionId, this.Protocol, GetCurrentMethod());
                }, _client.Cancellation.Token);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "{clientLocation} | {connectionId} | {protocol} | {currentMethod}", _client.Location, this.ConnectionId, this.Protocol, GetCurrentMethod());
            }
            Logger.Log(GetLogLevel(), "{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Leaving startup", _client.Location, this.ConnectionId, this.Protocol, GetCurrentMethod());
        }

        /// <summary>
        /// See OnSettingsChanged event.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected virtual Task OnSettingsChanged(IConnectionHandlerContext context)
        {
            // Called only when the client's current settings differ from the context's snapshot,
            // before OnCreateConnection and before the snapshot is refreshed.
            Logger.LogDebug("{clientLocation} | {connectionId} | {protocol} | Connection Settings Changed.", _client.Location, this.ConnectionId, this.Protocol);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called after new connection is created but before a Connect Request is sent.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        protected virtual Task OnCreateConnection(IConnectionHandlerContext context)
        {
            // First hook of an attempt after settings are available. An exception here fails the
            // attempt and leads to a retry.
            return Task.CompletedTask;
        }

        protected virtual Task ValidateHost(IConnectionHandlerContext context, string logPrefix)
        {
            // Runs after OnCreateConnection. The prefix carries location, current ConnectionId,
            // protocol and method for the override's own logging.
            return Task.CompletedTask;
        }

        protected virtual Task OnHostValidated(IConnectionHandlerContext context)
        {
            // Runs directly after ValidateHost and before any client-settings check or connect
            // request.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Check with host to see if connection is allowed.
        /// </summary>
        /// <returns>true if allowed, false otherwise.</returns>
        protected virtual Task<HostConnectionState> HandleGetClientSettings(IConnectionHandlerContext context)
        {
            // Called only when the previous attempt ended in PolicyTagsRejected or
            // ProcessRejected. Unknown lets the attempt continue, and any other value fails it
            // with that state.
            return Task.FromResult(HostConnectionState.Unknown);
        }
        protected virtual Task OnConnected(IConnectionHandlerContext context)
        {
            // Awaited after a Connected response is accepted but before ConnectionId and the
            // Connected state are published.
            return Task.CompletedTask;
        }
        protected virtual Task OnConnectionCompleted(IConnectionHandlerContext context)
        {
            // Awaited while state is Connected. The loop treats its completion as the end of the
            // connection and then records ConnectionClosed.
            return Task.CompletedTask;
        }
        protected virtual Task OnConnectionFinalCleanup(IConnectionHandlerContext context)
        {
            // Runs in a finally block after every attempt, including ones that end by break or
            // continue, and before the connection cancellation source is cancelled.
            return Task.CompletedTask;
        }

        protected virtual Task OnEndOfRetryLoop(IConnectionHandlerContext context)
        {
            // Runs after every pass, just before the retry delay, whatever the pass's outcome.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Contine connecting until stopped. Wait after recoverable exceptions before reconnecting
        /// </summary>
        /// <returns>Task that completes when stopped</returns>
        protected virtual async Task ConnectionHandler()
        {
            Logger.LogDebug("{clientLocation} | {currentMethod} | {protocol} | {currentMethod} | Waiting for settings", _client.Location, GetCurrentMethod(), this.Protocol, GetCurrentMethod());
            // The result is ignored here; the loop condition and the second WaitForSettings call
            // handle cancellation.
            await WaitForSettings(TimeSpan.FromSeconds(2)).ConfigureAwait(false);
            IConnectionHandlerContext context = null;
            // On the first pass context is null, so both null-conditional checks yield null and
            // the loop is entered.
            while (context?.ClientCancellation?.IsCancelled() != true && context?.ClientStopped != true)
            {
                // Passing the previous context lets an override carry values such as
                // LastConnectionState and LastConnectionErrorTime from one attempt into the next.
                // The base returns null, which would make the next line throw.
                context = CreateConnectionHandlerContext(context);
                Logger.LogDebug("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Connecting. Top of loop. connection state: {contextLastConnectionState}", _client.Location, this.ConnectionId, this.Protocol, GetCurrentMethod(), context.LastConnectionState);
                try
                {
                    try
                    {
                        // Check status of old connection before creating a new one.
                        if (this.ConnectionId != null)
                        {
                            // Polls every 500 ms until DisconnectedEvent is signalled.
                            // SetConnectionState sets it whenever the state leaves Connected.
                            while (true)
                            {
                                Logger.LogDebug("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Waiting for connection to close", _client.Location, this.ConnectionId, this.Protocol, GetCurrentMethod());
                                if (await _client.DisconnectedEvent.WaitOneAsync(500, _client.Cancellation.Token).ConfigureAwait(false))
                                {
                                    break;
                                }
                            }
                            if (this.ConnectionId != null)
                            {
                                // An old connection can lose out to a newer connection, while it was in the process of waiting for disconnect.
                                await Task.Delay(100).ConfigureAwait(false);
                            }
                            // Starts a new pass with a new context. Both finally blocks still run,
                            // including the retry delay, but the state update below is skipped.
                            continue;
                        }

                        // Cleared per attempt so a stale outcome cannot leak in. Unknown still
                        // here after a failure is mapped later to ConnectionClosed or
                        // ExceptionAuth.
                        context.NewConnectionState = HostConnectionState.Unknown;
                        context.NewErrorMessage = null;
                        // Counted only for attempts that got past the wait for an old connection.
                        this.ConnectionAttempts++;

                        // False only when the client is stopping. The break still runs both
                        // finally blocks before leaving the loop.
                        if (!await WaitForSettings(TimeSpan.FromSeconds(2)).ConfigureAwait(false))
                        {
                            break;  // Leaving ConnectLoop
                        }
                        // Compares the live settings with the context's snapshot, which is
                        // refreshed only later at UpdateSettings, so the hook still sees the old
                        // snapshot.
                        if (context.SettingsChanged(_client.Settings))
                        {
                            await OnSettingsChanged(context).ConfigureAwait(false);
                        }
                        await OnCreateConnection(context).ConfigureAwait(false);

                        string logPrefix = string.Format("{0} | {1} | {2} | {3}", _client.Location, ConnectionId, this.Protocol, GetCurrentMethod());
                        await ValidateHost(context, logPrefix).ConfigureAwait(false);
                        await OnHostValidated(context).ConfigureAwait(false);
                        // Example: the previous attempt ended ProcessRejected and the override
                        // returns PolicyTagsRejected. This attempt throws with that state kept,
                        // and the retry delay is 1000 ms.
                        if ((context.LastConnectionState == HostConnectionState.PolicyTagsRejected) ||
                            (context.LastConnectionState == HostConnectionState.ProcessRejected))
                        {
                            context.NewConnectionState = await HandleGetClientSettings(context).ConfigureAwait(false);
                            Logger.LogDebug("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | HandleGetClientSettings returned: {contextNewConnectionState}, connection state: {contextLastConnectionState}",
                                _client.Location, this.ConnectionId, this.Protocol, GetCurrentMethod(), context.NewConnectionState, context.LastConnectionState);
                            if (context.NewConnectionState != HostConnectionState.Unknown)
                            {
                                throw new ConnectionFailedException(string.Format("Connect settings request failed. {0}", context.NewConnectionState));
                            }
                        }

                        // Second comparison catches settings changed while the hooks above ran.
                        // Either way the snapshot is refreshed next.
                        if (context.SettingsChanged(_client.Settings))
                        {
                            Logger.LogDebug("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Connection Settings Changed.", _client.Location, this.ConnectionId, this.Protocol, GetCurrentMethod());
                        }
                        context.UpdateSettings(_client.Settings);
                        // Last cancellation check before the connect request, since the hooks
                        // above may have taken time.
                        if (context?.ClientCancellation?.IsCancelled() == true || context?.ClientStopped == true)
                        {
                            throw new ConnectionFailedException("Connection or client stopping");
                        }

                        Logger.Log(GetLogLevel(), "{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Calling ConnectAsync.", _client.Location, this.ConnectionId, this.Protocol, GetCurrentMethod());
                        var connectRequest = new ConnectRequest { Location = _client.Location };
                        // Each secret is sent only when non-empty, so a cleared NewClientSecret is
                        // not offered again.
                        if (_client.Settings.Security?.ClientSecret.IsNullOrEmpty() == false)
                        {
                            connectRequest.ClientSecret = _client.Settings.Security.ClientSecret;
                        }
                        if (_client.Settings.Security?.NewClientSecret.IsNullOrEmpty() == false)
                        {
                            connectRequest.NewClientSecret = _client.Settings.Security.NewClientSecret;
                        }

                        var connectResponse = await SendConnectMessageAsync(connectRequest, context).ConfigureAwait(false);
                        // A null response counts as GenericError, which keeps the default 1000 ms
                        // retry delay.
                        if (connectResponse == null)
                        {
                            context.NewConnectionState = HostConnectionState.GenericError;
                            throw new ConnectionFailedException("Connect failed. Response is null.");
                        }
                        else
                        {
                            // The id is kept even if the state below rejects the connection, so
                            // the exception message and the catch block can report it.
                            if (connectResponse.Id.IsNullOrEmpty() == false)
                            {
                                context.ConnectionId = connectResponse.Id;
                            }
                            // An Unknown state with an id counts as Connected. Unknown with no id
                            // fails below and is later mapped to ConnectionClosed or
                            // ExceptionAuth.
                            if (connectResponse.ConnectionState == HostConnectionState.Unknown && connectResponse.Id.IsNullOrEmpty() == false)
                            {
                                Logger.LogDebug("{clientLocation} | {connectResponseId} | {protocol} | {currentMethod} | Setting connection state to Connect.",
                                    _client.Location, connectResponse.Id, this.Protocol, GetCurrentMethod());
                                connectResponse.ConnectionState = HostConnectionState.Connected;
                            }
                            if (connectResponse.ConnectionState != HostConnectionState.Connected)
                            {
                                context.NewConnectionState = connectResponse.ConnectionState;
                                if (connectResponse.ErrorMessage.IsNullOrEmpty() == false)
                                {
                                    context.NewErrorMessage = connectResponse.ErrorMessage;
                                }
                                // The warning is written only when security settings exist; the
                                // attempt fails either way.
                                if (connectResponse.ConnectionState == HostConnectionState.ProcessRejected && _client.Settings.Security != null)
                                {
                                    Logger.LogWarning("{clientLocation} | {connectResponseId} | {protocol} | {currentMethod} | Host rejected connection. Error message: {connectResponseErrorMessage}",
                                        _client.Location, connectResponse.Id, this.Protocol, GetCurrentMethod(), connectResponse.ErrorMessage);
                                }
                                throw new ConnectionFailedException(string.Format("{0} | {1} | {2}", context.ConnectionId, connectResponse.ConnectionState, connectResponse.ErrorMessage));
                            }
                            Logger.LogDebug("{clientLocation} | {connectResponseId} | {protocol} | {currentMethod} | Connected | New connection id: {connectResponseId}",
                                _client.Location, connectResponse.Id, this.Protocol, GetCurrentMethod(), connectResponse.Id);
                            await OnConnected(context).ConfigureAwait(false);

                            // After a successful connect with a rotated secret, the new secret
                            // becomes the current one and the pending one is cleared, so later
                            // connects send only the new ClientSecret.
                            if (!connectRequest.NewClientSecret.IsNullOrEmpty())
                            {
                                if (_client.Settings.Security == null)
                                {
                                    _client.Settings.Security = new ClientSecurity();
                                }
                                _client.Settings.Security.ClientSecret = connectRequest.NewClientSecret;
                                _client.Settings.Security.NewClientSecret = string.Empty;
                            }

                            // Make sure the IoComplete.TrySetResult, used to pass the connect response, doesn't result in any additional calls to ConnectAsync before we report complete.
                            // We've seen unexplained multiple calls to SendConnect after receiving a response.
                            await Task.Yield();

                            Logger.Log(GetLogLevel(), "{clientLocation} | {connectResponseId} | {protocol} | {currentMethod} | Connect wait done.", _client.Location, connectResponse.Id, this.Protocol, GetCurrentMethod());

                            // A Connected response without an id is still rejected, and
                            // ProcessRejected makes the next retry wait
                            // RejectedConnectionInterval.
                            if (context.ConnectionId.IsNullOrEmpty())
                            {
                                context.NewConnectionState = HostConnectionState.ProcessRejected;
                                throw new ConnectionFailedException("Connect failed. Id is null.");
                            }
                            // Published before the state change, so ConnectionChanged subscribers
                            // see the new id. A non-null id also makes the next pass wait for
                            // disconnect first.
                            this.ConnectionId = context.ConnectionId;
                            this.SetConnectionState(HostConnectionState.Connected);
                            Logger.LogDebug("{clientLocation} | {connectResponseId} | {protocol} | {currentMethod} | Connect Response Received. Blocking connection loop until stream completes.",
                                _client.Location, connectResponse.Id, this.Protocol, GetCurrentMethod());

                            await OnConnectionCompleted(context).ConfigureAwait(false);

                            // Reset again after the stream ends, so the next reconnect starts
                            // counting from zero.
                            this.ConnectionAttempts = 0;

                            // Normal end of a connection, so the later SetConnectionState moves
                            // Connected to ConnectionClosed, which clears ConnectionId and signals
                            // disconnect.
                            context.NewConnectionState = HostConnectionState.ConnectionClosed;
                            Logger.LogDebug("{clientLocation} | {connectResponseId} | {protocol} | {currentMethod} | Connect completed.",
                                _client.Location, connectResponse.Id, this.Protocol, GetCurrentMethod());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Prefers this attempt's id over the handler's published one.
                        var connectionId = context.ConnectionId ?? this.ConnectionId;
                        Logger.LogWarning(ex, "{clientLocation} | {connectionId} | {protocol} | {currentMethod}", _client.Location, connectionId, this.Protocol, GetCurrentMethod());
                        // Failures with an id are always handled. Example: failures without an id
                        // every second are passed on only about once per 10 s, though each is
                        // still logged above.
                        if (connectionId.IsNullOrEmpty() == false || DateTime.UtcNow - context.LastConnectionErrorTime > ConnectionLogInterval)
                        {
                            context.LastConnectionErrorTime = DateTime.UtcNow;
                            CommonExceptionHandler(ex, connectionId, GetCurrentMethod(), context.ConnectionCancellation);
                        }
                    }
                    finally
                    {
                        // Lets derived classes release per-attempt resources whether the attempt
                        // succeeded, failed, or left by break or continue.
                        await OnConnectionFinalCleanup(context).ConfigureAwait(false);
                        Logger.LogDebug("{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod} | Client cancelling: {clientCancelled}, Protocol canceling: {protocolCancelled}",
                           _client.Location, context.ConnectionId, this.Protocol, GetCurrentMethod(), _client.Cancellation.IsCancellationRequested, context.ConnectionCancellation?.IsCancellationRequested);
                        // In case we got here due to an internal exception
                        context.ConnectionCancellation?.Cancel();        // Force message registration waiters to exit if waiting.
                    }
                    // At this point the connection is either closed or in error.
                    // Both cases we can clean up the connection and will want to retry connecting.
                    context.ClientStopped = context.ClientCancellation.IsCancelled();
                    // Example: if ValidateHost throws before any state is set, this becomes
                    // ConnectionClosed, or ExceptionAuth when authentication was unavailable, and
                    // both retry after 1000 ms.
                    if (context.NewConnectionState == HostConnectionState.Unknown)
                    {
                        if (context.AuthStatus == AuthenticationStatus.Unavailable)
                        {
                            context.NewConnectionState = HostConnectionState.ExceptionAuth;
                        }
                        else
                        {
                            context.NewConnectionState = HostConnectionState.ConnectionClosed;
                        }
                    }
                    this._initialized = true;
                    // When the previous state was Connected, this clears ConnectionId, signals
                    // DisconnectedEvent and cancels the protocol Cancellation.
                    this.SetConnectionState(context.NewConnectionState);
                }
                finally
                {
                    await OnEndOfRetryLoop(context).ConfigureAwait(false);
                    // Delay length depends on this attempt's outcome. It uses the client token so
                    // that stopping the client cuts the wait short.
                    await RetryDelayAsync(context.NewConnectionState, context.ClientCancellation.Token).ConfigureAwait(false);
                }
            }

            // Checks the client's own state, so the final ConnectionClosed notification is sent
            // only when the client does not already report it.
            if (_client.ConnectionState != HostConnectionState.ConnectionClosed)
            {
                Logger.LogDebug("{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod} | Leaving. Setting connection state to closed. Previous state: {connectionState}.", _client.Location, context.ConnectionId, this.Protocol, GetCurrentMethod(), _client.ConnectionState);
                SetConnectionState(HostConnectionState.ConnectionClosed);
            }
            else
            {
                Logger.LogDebug("{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod} | Leaving. Connection already closed.", _client.Location, context.ConnectionId, this.Protocol, GetCurrentMethod());
            }
        }

        /// <summary>
        /// Polls at the given interval until protocol settings exist or the client is cancelled. It
        /// returns false only in the cancelled case.
        /// </summary>
        protected async Task<bool> WaitForSettings(TimeSpan delay)
        {
            var clientCancellation = _client.Cancellation;
            while (!clientCancellation.IsCancellationRequested && HasProtocolSettings == false)
            {
                Logger.LogDebug("{clientLocation} | {protocol} | {currentMethod} | Waiting for settings", _client.Location, this.Protocol, GetCurrentMethod());
                await Task.Delay(delay).ConfigureAwait(false);
            }
            Logger.LogDebug("{clientLocation} | {protocol} | {currentMethod} | Settings found.", _client.Location, this.Protocol, GetCurrentMethod());
            return !clientCancellation.IsCancelled();
        }

        /// <summary>
        /// Called by ConnectionHandler to wait before trying to reconnect after reporte error.
        /// </summary>
        /// <param name="newConnectionState"></param>
        /// <param name="clientCancellation">A cancellation token to allow for an early exit</param>
        /// <returns>Task</returns>
        protected async Task RetryDelayAsync(HostConnectionState newConnectionState, CancellationToken clientCancellation)
        {
            int delay = 1000;
            switch (newConnectionState)
            {
                case HostConnectionState.ProcessRejected:
                    delay = RemoteMessageHandlerBase.RejectedConnectionInterval;
                    break;
                case HostConnectionState.GenericError:
                    break;
                case HostConnectionState.ExceptionAuth:
                    break;
                case HostConnectionState.PolicyTagsRejected:
                    break;
            }
            // A cancelled token skips the wait entirely. A cancellation during the wait is
            // swallowed so the loop can check its exit condition.
            if (clientCancellation.IsCancellationRequested == false)
            {
                try
                {
                    Logger.LogDebug("{clientLocation} | {stringEmpty} | {protocol} | {currentMethod}. Delaying {timeout}ms.", _client.Location, string.Empty, this.Protocol, GetCurrentMethod(), delay);
                    await Task.Delay(delay, clientCancellation).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Could be task cancel
                }
            }
        }

        /// <summary>
        /// Cancel active connections to host
        /// </summary>
        public virtual Task StopAsync()
        {
            Logger.LogDebug("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Canceling: {cancellation} ", _client.Location, ConnectionId, Protocol, GetCurrentMethod(), Cancellation?.IsCancellationRequested);
            Cancellation?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Invoked only on an actual change, after the state and client events are updated but
        /// before ConnectionChanged is raised.
        /// </summary>
        protected virtual void _OnConnectionStateChanged(HostConnectionState oldState) { }

        /// <summary>
        /// Example: Connected to ConnectionClosed resets ConnectedEvent, sets DisconnectedEvent,
        /// clears the id, cancels and raises ConnectionChanged(false). ProcessRejected to
        /// GenericError only runs the hook and raises ConnectionChanged(false).
        /// </summary>
        public void SetConnectionState(HostConnectionState state)
        {
            var oldState = this.ConnectionState;
            // Repeating the same state is a no-op: no events, no hook, no notification.
            if (state == this.ConnectionState) return;
            this.ConnectionState = state;
            Logger.LogDebug("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | New ConnectionState: {connectionState}, previous state: {previousState}", _client.Location, ConnectionId, Protocol, GetCurrentMethod(), ConnectionState, oldState);
            if (ConnectionState == HostConnectionState.Connected)
            {
                // The client's events, not this handler's ConnectedEvent, are the ones signalled
                // here.
                _client.ConnectedEvent.Set();
                _client.DisconnectedEvent.Reset();
                this.ConnectionAttempts = 0;
            }
            else if (oldState == HostConnectionState.Connected)
            {
                _client.ConnectedEvent.Reset();
                _client.DisconnectedEvent.Set();

                // Clearing the id lets the next loop pass skip the wait for an old connection.
                ConnectionId = null;
                Logger.LogDebug("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Canceling: {cancellation} ", _client.Location, ConnectionId, Protocol, GetCurrentMethod(), Cancellation?.IsCancellationRequested);
                // Cancelling on leaving Connected stops anything still using the dropped
                // connection.
                Cancellation?.Cancel();
            }
            _OnConnectionStateChanged(oldState);
            if (oldState != ConnectionState && ConnectionChanged != null)
            {
                ConnectionChanged(ConnectionState == HostConnectionState.Connected);
            }
        }

        /// <summary>
        /// While the client is stopping, the exception is logged only as a warning and nothing is
        /// cancelled. Otherwise it is logged as an error and the connection's cancellation source
        /// is cancelled.
        /// </summary>
        protected void CommonExceptionHandler(Exception e, string connectionId, string methodName, CancellationTokenSource connectionCancellation)
        {
            if (_client.Cancellation.IsCancellationRequested)
            {
                Logger.LogWarning("{clientLocation} | {connectionId} | {methodName} | Client Stopped.", _client.Location, connectionId, methodName);
            }
            else
            {
                Logger.LogError(e, "{clientLocation} | {connectionId} | {methodName} | {protocol} | Stream canceling: {cancellation}", _client.Location, connectionId, methodName, Protocol, connectionCancellation?.IsCancellationRequested);
                connectionCancellation?.Cancel();
            }
        }


        /// <summary>
        /// Waits for the running loop only when this protocol's cancellation was requested. It
        /// returns true if the client is still running, so Start may proceed.
        /// </summary>
        protected async Task<bool> WaitForStopAsync()
        {
            if (_connectionHandlerTask != null && Cancellation.IsCancellationRequested)
            {
                Logger.LogDebug("{clientLocation} | {protocol} | Protocol is stopping. Waiting until done to re-start.", _client.Location, Protocol);
                await _connectionHandlerTask.ConfigureAwait(false);
            }
            return !_client.Cancellation.IsCancellationRequested;
        }

        protected LogLevel GetLogLevel()
        {
            // The level for connection-progress messages comes from the Connections debug-context
            // mode.
            return Utils.DebugContextToLogLevel((uint)Utils.DebugContextModes.Connections);
        }

        protected virtual IConnectionHandlerContext CreateConnectionHandlerContext(IConnectionHandlerContext previousContext)
        {
            // The base returns null and ConnectionHandler dereferences the result at once, so a
            // derived class must return a non-null context.
            return null;
        }
    }
}
