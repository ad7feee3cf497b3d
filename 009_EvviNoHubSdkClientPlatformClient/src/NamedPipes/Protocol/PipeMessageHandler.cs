/*
 * Carries a hub client's requests, replies and stream messages over a local named pipe. A connect
 * loop creates pipes until one connects. After the host is checked, a pipe reader and two
 * background loops start: one writes each wrapper posted to `_requestBuffer` onto the pipe as
 * protobuf bytes, and the other takes replies from `_responseBuffer` and matches each one by Id to
 * a waiting `ResponseRecord` in `_responseMap`. Incoming pipe data is parsed in `OnDataReceived`;
 * stream messages go straight to the plugin, and every other message type is queued as a reply.
 * Each request method first registers a record with `AddNewResponse`, then posts the request, then
 * waits on the record, and `WaitForResponseAsync` removes the map entry when the wait ends.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Google.Protobuf;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.Client.Core;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.NamedPipes;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.Security;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.NamedPipes.Protocol
{
	/// <summary>
	/// Named-pipe implementation of the base handler's connection hooks and request API. All
	/// request traffic shares the two buffers and the response map, whichever pipe is current, and
	/// `_clientPipe` is the pipe that the public request methods use.
	/// </summary>
	internal class PipeMessageHandler : RemoteMessageHandlerBase
	{
		/// <summary>
		/// Outbound queue. The stream-response writer, the handshake helpers and every public
		/// request method post here. In this class only `RequestsHandlerAsync` takes items out, so
		/// wrappers reach the pipe in the order they were posted. The buffer is never emptied on
		/// disconnect, so items left over are written by the next connection's writer loop.
		/// </summary>
		public readonly BufferBlock<HubMessageWrapper> _requestBuffer = new BufferBlock<HubMessageWrapper>();
		/// <summary>
		/// Reply queue. `HandleData` posts every non-stream, non-empty incoming wrapper here, and
		/// `HandleResponses` drains it through `GetNextResponseAsync`, which decouples the pipe
		/// reader from record matching.
		/// </summary>
		public readonly BufferBlock<HubMessageWrapper> _responseBuffer = new BufferBlock<HubMessageWrapper>();
		/// <summary>
		/// Pending requests keyed by wrapper Id. An entry is added before its request is posted,
		/// filled by `UpdateResponseRecord`, removed by the waiter in `WaitForResponseAsync`'s
		/// finally block, and cleared in bulk by `StopAsync`.
		/// </summary>
		private readonly ConcurrentDictionary<string, ResponseRecord> _responseMap = new ConcurrentDictionary<string, ResponseRecord>();
		/// <summary>
		/// The pipe that the public methods send on. `OnCreateConnection` sets it for each attempt.
		/// It is cleared after a failed attempt closes its pipe, when the current pipe raises
		/// `PipeClosed`, and at the end of the retry loop. Readers copy it into a local first so
		/// that a concurrent reset cannot change the pipe partway through a call.
		/// </summary>
		private ClientPipe _clientPipe;

		public PipeMessageHandler(RemoteMessagePluginBase remotePlugin, IClient client) : base(remotePlugin)
		{
			_client = client;
			// Starts null. Log lines print it as-is, and the request writer falls back to it only
			// when the context has no connection id of its own.
			ConnectionId = null;
		}

		/// <summary>
		/// Hands out the current pipe's cancellation source. When there is no pipe, it builds a
		/// fresh source and cancels it before returning, so callers always get a non-null source
		/// whose token is already cancelled rather than one that would wait forever.
		/// </summary>
		public override CancellationTokenSource Cancellation
		{
			get
			{
				var cancellation = _clientPipe?.Cancellation;
				if (cancellation == null)
				{
					cancellation = new CancellationTokenSource();
					Utils.Logger.Log(GetLogLevel(),
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Canceling new token.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					cancellation.Cancel();
				}

				return cancellation;
			}
		}

		public override IpcProtocol Protocol => IpcProtocol.NamedPipes;
		/// <summary>
		/// Null when the client settings have no named-pipe section. `CreateClient` reads
		/// `PipeName` from it without a null check, so connecting requires these settings to exist
		/// by then.
		/// </summary>
		private NamedPipesProtocolSettings _protocolSettings => _client.Settings.Protocol?.NamedPipes;

		/// <summary>
		/// Combined with `HasClientCert()` in `HandleGetClientSettings` and `ShouldWaitForSettings`
		/// to decide whether the settings exchange is still needed.
		/// </summary>
		protected override bool HasProtocolSettings => _client.Settings.ProtocolSettingsAvailable(Protocol);

		/// <summary>
		/// Builds an unconnected pipe to the configured name on the local machine ("." is the local
		/// server in named-pipe paths). Each pipe gets its own new `ObjectId` string as its
		/// connection id, which keeps successive attempts apart in the logs.
		/// </summary>
		private ClientPipe CreateClient()
		{
			var clientPipe = new ClientPipe(".", _protocolSettings.PipeName)
			{
				ConnectionId = ObjectId.GenerateNewId().ToString()
			};

			// Both handlers take the raising pipe as the sender, which lets them act on that exact
			// pipe even after `_clientPipe` has moved on to a newer one.
			clientPipe.DataReceived += (sender, args) => { OnDataReceived(sender, args); };
			clientPipe.PipeClosed += (sender, args) => { OnPipeClosed(sender, args); };

			return clientPipe;
		}

		/// <summary>
		/// Cancels the closed pipe's source. That ends the writer's `ReceiveAsync`, the
		/// `HandleResponses` loop and any `WaitForResponseAsync` calls bound to this pipe.
		/// </summary>
		private void OnPipeClosed(object sender, EventArgs args)
		{
			var clientPipe = (ClientPipe) sender;
			Utils.Logger.LogDebug(
				"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Pipe Closed. Canceling: {cancelling} ",
				_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), clientPipe.Cancellation?.IsCancellationRequested);
			clientPipe.Cancellation?.Cancel();
			// Only clears the shared field when the closed pipe is still current, so a late close
			// event from an earlier attempt cannot drop a newer pipe.
			if (clientPipe == _clientPipe)
				_clientPipe = null;
		}

		/// <summary>
		/// Queues the response without registering a response record, so no reply is awaited. The
		/// returned task is complete as soon as the item is queued, not when it is written to the
		/// pipe, and `context` is not read.
		/// </summary>
		public override Task WriteMessageStreamResponse(object context, HubResponse response)
		{
			var messageWrapper = new HubMessageWrapper {HubResponseMsg = response};
			_requestBuffer.Post(messageWrapper);

			return Task.CompletedTask; // This is an indication that the function actually completed
		}

		/// <summary>
		/// Captures the previous context together with the client's cancellation source,
		/// certificate and pipe name as they are at the moment this context is created.
		/// </summary>
		protected override IConnectionHandlerContext CreateConnectionHandlerContext(IConnectionHandlerContext previousContext)
		{
			return new PipeConnectionHandlerContext
			{
				PreviousContext = previousContext,
				ClientCancellation = _client.Cancellation,
				CurrentClientCert = _client.Settings.Security?.Certs?.ClientCert,
				CurrentPipeName = _client.Settings.Protocol?.NamedPipes?.PipeName
			};
		}

		/// <summary>
		/// Keeps making new pipes until one connects. The loop ends on a successful connect, when
		/// the client is cancelled or `Started` is false, or by rethrowing on cancellation. If the
		/// loop never runs, `pipeContext.Pipe` stays null. If it ends after a failure, `Pipe`
		/// refers to the last pipe, which has already been closed.
		/// </summary>
		protected override async Task OnCreateConnection(IConnectionHandlerContext context)
		{
			var pipeContext = (PipeConnectionHandlerContext) context;
			pipeContext.Pipe = null;

			Utils.Logger.LogDebug(
				"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Creating pipe and Connecting | {pipeName} | Attempts: {connectionAttempts}",
				_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod(), _protocolSettings?.PipeName, ConnectionAttempts);

			// looping while connecting so pipe can be swapped if connection at this priority fails
			while (!_client.Cancellation.IsCancellationRequested && Started)
			{
				// The new pipe becomes current before `ConnectAsync`, so `Subscribe` and the
				// publish methods can already see it during the attempt.
				pipeContext.Pipe = CreateClient();
				_clientPipe = pipeContext.Pipe;

				// Start time of this attempt, used by the pacing check at the bottom of the loop.
				var currentTime = DateTime.Now;
				try
				{
					// `ConnectAsync` is given 5000. A `TimeoutException` from it is only logged,
					// and the loop closes the pipe and tries again.
					await pipeContext.Pipe.ConnectAsync(5000).ConfigureAwait(false);
					break;
				}
				catch (OperationCanceledException)
				{
					Utils.Logger.LogDebug(
						"{pipeType} | {connectionId} | {currentMethod} | Operation cancelled.",
						pipeContext.Pipe?.PipeType, ConnectionId, Utils.GetCurrentMethod());
					// Cancellation is not retried. It propagates to the base connection logic
					// instead of moving on to another attempt.
					throw;
				}
				catch (TimeoutException)
				{
					Utils.Logger.LogWarning(
						"{pipeType} | {connectionId} | {currentMethod} | Timed out waiting for connection to host. Will retry.",
						pipeContext.Pipe?.PipeType, ConnectionId, Utils.GetCurrentMethod());
				}
				catch (Exception e)
				{
					Utils.Logger.LogError(e,
						"{pipeType} | {connectionId} | {currentMethod} | Waiting for connection",
						pipeContext.Pipe?.PipeType, ConnectionId, Utils.GetCurrentMethod());
				}

				try
				{
					Utils.Logger.Log(GetLogLevel(),
						"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Closing | {pipeName}",
						_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod(), _protocolSettings?.PipeName);
					// A pipe that failed to connect is closed and the shared field cleared, so
					// public request methods report "Pipe not initialized" instead of posting to
					// it. A failure while closing is only logged.
					await pipeContext.Pipe.CloseAsync(true).ConfigureAwait(false);
					_clientPipe = null;
				}
				catch (Exception e)
				{
					Utils.Logger.LogWarning(e,
						"{pipeType} | {connectionId} | {currentMethod} | Exception closing not connected pipe",
						pipeContext.Pipe?.PipeType, ConnectionId, Utils.GetCurrentMethod());
				}

				// Paces fast failures. If the attempt plus the close took 1000 ms or less, the
				// loop sleeps 1000 ms. For example, a refusal after 200 ms means the next attempt
				// starts about 1.2 s after the last one began, while a timeout that took about 5 s
				// retries at once.
				var diff = DateTime.Now - currentTime;
				if (diff.TotalMilliseconds <= 1000)
				{
					await Task.Delay(1000).ConfigureAwait(false);
				}
			}

			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Leaving OnCreateConnection. Connecting | Started: {started}, Attempts: {connectionAttempts}",
				_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod(), Started, ConnectionAttempts);
		}

		/// <summary>
		/// Runs after the host passes validation. With no pipe it returns without starting
		/// anything. Otherwise it starts the pipe reader first, so incoming replies can be
		/// received, then the reply-matching task, then the request writer. Both tasks are given
		/// `ConnectionCancellation.Token`, so if that source is already cancelled, `Task.Run`
		/// cancels the task without running it.
		/// </summary>
		protected override async Task OnHostValidated(IConnectionHandlerContext context)
		{
			var pipeContext = (PipeConnectionHandlerContext) context;
			if (pipeContext?.Pipe == null)

			{
				return;
			}

			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Starting Pipe Reader.",
				_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());

			// Start Pipe Reader
			await pipeContext.Pipe.StartReaderAsync().ConfigureAwait(false);
			// Its task ends only when `HandleResponses` returns, and on the way out it cancels the
			// connection source.
			pipeContext.ResponseHandlerTask = Task.Run(() => StartResponseHandler(pipeContext),
				pipeContext.ConnectionCancellation.Token);

			// Start writer tasks to send queued writes to pipe
			pipeContext.RequestsHandlerTask = Task.Run(() => StartRequestsHandler(pipeContext),
				pipeContext.ConnectionCancellation.Token);
		}

		/// <summary>
		/// Sends the connect request through the common request path on the context's pipe. When
		/// the client settings hold certificates, they are attached as pipe settings inside the
		/// request. The result is null when there is no pipe, no reply arrives, an error occurs, or
		/// the reply wrapper holds a different message type.
		/// </summary>
		protected override async Task<ConnectResponse> SendConnectMessageAsync(ConnectRequest request, IConnectionHandlerContext context)
		{
			var pipeContext = (PipeConnectionHandlerContext) context;
			// Add certs to connect settings if not including as part of settings exchange
			var requestMessage = new HubMessageWrapper()
			{
				ConnectRequestMsg = request
			};

			if (_client.Settings.Security?.Certs != null)
			{
				Utils.Logger.LogDebug(
					"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Sending connection request with certs.",
					_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());
				requestMessage.ConnectRequestMsg.PipeSettings = new PipeConnectSetting()
				{
					Certs = _client.Settings.Security.Certs
				};
			}
			else
			{
				Utils.Logger.LogDebug(
					"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Sending connection request without certs.",
					_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());
			}

			var response = await SendRequestMessageCommon(pipeContext.Pipe, requestMessage).ConfigureAwait(false);
			return response?.ConnectResponseMsg;
		}

		/// <summary>
		/// No pipe-specific work is needed once connected; the background tasks were already
		/// started in `OnHostValidated`.
		/// </summary>
		protected override Task OnConnected(IConnectionHandlerContext context)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Completes when both background tasks have finished. The reply task cancels the pipe's
		/// source when it ends, which makes the writer's `ReceiveAsync` throw, so one task ending
		/// brings down the other.
		/// </summary>
		protected override Task OnConnectionCompleted(IConnectionHandlerContext context)
		{
			var pipeContext = (PipeConnectionHandlerContext) context;
			return Task.WhenAll(pipeContext.ResponseHandlerTask, pipeContext.RequestsHandlerTask);
		}

		/// <summary>
		/// Closes the context's pipe synchronously if there is one; nothing else is released here.
		/// </summary>
		protected override Task OnConnectionFinalCleanup(IConnectionHandlerContext context)
		{
			var pipeContext = (PipeConnectionHandlerContext) context;
			pipeContext.Pipe?.Close(false);
			return Task.CompletedTask;
		}

		/// <summary>
		/// Once retrying stops, the shared pipe is cleared, so later public calls fail fast with
		/// their "no pipe" result.
		/// </summary>
		protected override Task OnEndOfRetryLoop(IConnectionHandlerContext context)
		{
			_clientPipe = null;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Two checks, either of which throws to fail the connection. If `RemoteAssemblyInfo` is
		/// configured, the executable path behind the pipe handle is checked against the configured
		/// name, path and public key, and an `Invalid` status throws. Then the optional
		/// `ValidateHost` callback is given the pipe handle and whether the status is at least
		/// `Valid`.
		/// </summary>
		protected override async Task ValidateHost(IConnectionHandlerContext context, string logPrefix)
		{
			var pipeContext = (PipeConnectionHandlerContext) context;
			var pipe = pipeContext.Pipe;
			var auth = new PipeAuthentication();
			// The path is lower-cased before it is passed to `ValidateAssembly` and placed in the
			// failure messages.
			var clientExePath = auth.GetClientExecutablePath(pipe?.Pipe?.SafePipeHandle).ToLowerInvariant();

			var remoteAssemblyInfo = _client.Settings.Security?.RemoteAssemblyInfo;
			if (pipe != null && remoteAssemblyInfo != null)
			{
				pipe.ValidateAssembly(clientExePath, remoteAssemblyInfo.Name, remoteAssemblyInfo.Path,
					remoteAssemblyInfo.PublicKey, logPrefix);
				if (pipe.Status == AuthenticationStatus.Invalid)
				{
					throw new Exception($"Assembly file verification failed: {clientExePath}");
				}
			}

			// The callback is skipped when there is no pipe or no callback is set. A false answer
			// marks the pipe `Invalid` before throwing, even if the assembly check passed.
			if (pipe != null && _client.ValidateHost != null && !await _client.ValidateHost(pipe.Pipe?.SafePipeHandle, pipe.Status >= AuthenticationStatus.Valid).ConfigureAwait(false))
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {stringEmpty} | {protocol} | {currentMethod} | Assembly verification failed due to callback for: {clientExePath}",
					_client.Location, string.Empty, Protocol, Utils.GetCurrentMethod(), clientExePath);
				pipe.Status = AuthenticationStatus.Invalid;
				throw new Exception($"Assembly verification failed due to callback for: {clientExePath}");
			}
		}

		/// <summary>
		/// Gets the client certificate and pipe settings from the host when they are missing.
		/// `Stopping` is returned when they are present, either already or after an `Ack`;
		/// `CriticalError` when the host refuses for lack of security; `PipeError` for a `None`
		/// status, an unknown status or a timed-out wait. A null reply or a `Disconnected` status
		/// falls through to polling until the settings appear another way or the wait is cancelled.
		/// </summary>
		protected override async Task<HostConnectionState> HandleGetClientSettings(IConnectionHandlerContext context)
		{
			var pipeContext = (PipeConnectionHandlerContext) context;
			var clientPipe = pipeContext.Pipe;
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod}",
				_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());

			// Get Settings from Host if needed
			if (_client.Settings.HasClientCert() && HasProtocolSettings)
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Settings already present.",
					_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());
				return HostConnectionState.Stopping;
			}

			var settingsRequest = new ClientSettingsRequest()
			{
				RequestId = ObjectId.GenerateNewId().ToString(),
				Location = _client.Location,
				IncludeCerts = true,
				ProtocolType = IpcProtocol.NamedPipes
			};
			// Uses the context's pipe directly rather than `_clientPipe`. A null result means no
			// usable reply, for any reason.
			var settingsResponse = await SendSettingsRequestMessage(clientPipe, settingsRequest).ConfigureAwait(false);
			if (settingsResponse != null)
			{
				Utils.Logger.LogDebug(
					"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Settings request returned: {settingsResponseStatus}, Contains certs = {settingsResponseHasClientCert}",
					_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod(), settingsResponse.Status, settingsResponse.HasClientCert());

				// validate response Id matches
				if (settingsResponse.RequestId != settingsRequest.RequestId)
					throw new Exception("Settings request id does not match response.");

				switch (settingsResponse.Status)
				{
					// save to settings
					case ClientSettingsStatus.Ack:
						// An `Ack` without a certificate still returns `Stopping`, with the stored
						// settings left unchanged.
						if (settingsResponse.HasClientCert())
						{
							if (_client.Settings.Security == null)
							{
								Utils.Logger.LogWarning(
									"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Security was null",
									_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());
								// Security is created on demand so that the received certificates
								// have somewhere to be stored.
								_client.Settings.Security = new ClientSecurity();
							}

							Utils.Logger.LogDebug(
								"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Setting certs received from SettingsResponse.",
								_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());
							_client.Settings.Security.Certs = settingsResponse.Certs;
						}
						return HostConnectionState.Stopping; // this just means we need to restart to get into connect state

					// drop to allow a retry
					case ClientSettingsStatus.NoSecurity:
						Utils.Logger.LogWarning(
							"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Host rejected connection settings request.",
							_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());
						return HostConnectionState.CriticalError;

					// no special steps to take here
					case ClientSettingsStatus.None:
						Utils.Logger.LogWarning(
							"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Settings response is None.",
							_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());
						return HostConnectionState.PipeError;

					// change primary state to disconnect - secondary state will cause restart
					case ClientSettingsStatus.Disconnected:
						// Unlike the other cases, this one only breaks out of the switch.
						// Execution continues into the polling loop below, which returns
						// `Stopping` or `PipeError` depending on whether the settings exist when
						// polling ends.
						SetConnectionState(HostConnectionState.ShutdownRequest);
						break;

					default: // not sure what happened here
						return HostConnectionState.PipeError;
				}
			}
			else
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {pipeContextConnectionId} | {protocol} | {currentMethod} | Settings response is null.",
					_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod());
			}

			// Client settings not received -> Try to get from Notification
			var cancellation = _client.Cancellation;
			var startTime = DateTime.UtcNow;
			while (ShouldWaitForSettings(clientPipe, cancellation))
			{
				// Throttles the progress log to about once per 500 ms. For example, with 100 ms
				// delays, the checks at 100 to 500 ms do not log, the one near 600 ms does and
				// resets the clock, and the next log comes near 1200 ms.
				if ((DateTime.UtcNow - startTime).TotalMilliseconds > 500)
				{
					Utils.Logger.LogDebug(
						"{clientLocation} | {protocol} | {currentMethod} | Waiting for settings",
						_client.Location, Protocol, Utils.GetCurrentMethod());
					startTime = DateTime.UtcNow;
				}

				await Task.Delay(100).ConfigureAwait(false);
			}

			// Evaluated again after the loop. Stopping is returned only if the settings are
			// present at this moment; otherwise the result is PipeError.
			var result = _client.Settings.HasClientCert() && HasProtocolSettings;
			Utils.Logger.LogDebug(
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | result: {result}, canceled: {clientIsCancellationRequested}, connection canceled: {pipeIsCancellationRequested}, Has cert: {hasCert}, Has protocol: {hasProtocolSettings}",
				_client.Location, pipeContext.ConnectionId, Protocol, Utils.GetCurrentMethod(), result, cancellation.IsCancellationRequested,
				clientPipe.Cancellation.IsCancellationRequested, _client.Settings.HasClientCert(), HasProtocolSettings);
			return result ? HostConnectionState.Stopping : HostConnectionState.PipeError;
		}

		/// <summary>
		/// True only while neither the client nor the pipe is cancelled and at least one of the
		/// certificate or the protocol settings is still missing.
		/// </summary>
		private bool ShouldWaitForSettings(ClientPipe clientPipe, CancellationTokenSource cancellation)
		{
			return !cancellation.IsCancellationRequested &&
				   !clientPipe.Cancellation.IsCancellationRequested &&
				   (!_client.Settings.HasClientCert() || !HasProtocolSettings);
		}

		/// <summary>
		/// Wraps the reply loop. When `HandleResponses` returns for any reason, the connection's
		/// cancellation source is cancelled, marking this connection as over for the base handler.
		/// </summary>
		private async Task StartResponseHandler(PipeConnectionHandlerContext context)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod} | Calling HandleResponses | Cancelled: {cancelled}",
				_client.Location, context.ConnectionId, Protocol, Utils.GetCurrentMethod(), context.ConnectionCancellation?.IsCancellationRequested);
			await HandleResponses(context.Pipe).ConfigureAwait(false);

			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod} | Exiting Response handler. Canceling: {cancelled}",
				_client.Location, context.ConnectionId, Protocol, Utils.GetCurrentMethod(), context.ConnectionCancellation?.IsCancellationRequested);
			context.ConnectionCancellation.Cancel();
		}

		private async Task StartRequestsHandler(PipeConnectionHandlerContext context)
		{
			// Yields once so the rest of the method runs as a continuation rather than inline in
			// the `Task.Run` delegate.
			await Task.Yield();
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod} | Calling RequestsHandlerAsync",
				_client.Location, context.ConnectionId, Protocol, Utils.GetCurrentMethod());
			await RequestsHandlerAsync(context).ConfigureAwait(false);

			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod} | Exiting Requests handler",
				_client.Location, context.ConnectionId, Protocol, Utils.GetCurrentMethod());
		}

		/// <summary>
		/// The single writer for the pipe. It takes wrappers from `_requestBuffer`, serialises each
		/// with protobuf `ToByteArray`, and writes it. It flushes only when the queue is empty
		/// after a write, so a burst is written back-to-back and flushed once. For example, three
		/// queued messages give three writes and one flush after the third, provided nothing new
		/// arrives in between.
		/// </summary>
		private async Task RequestsHandlerAsync(PipeConnectionHandlerContext context)
		{
			var clientPipe = context.Pipe;
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod}",
				_client.Location, context.ConnectionId, Protocol, Utils.GetCurrentMethod());
			try
			{
				while (context.ClientCancellation?.IsCancellationRequested != true &&
					   !context.ConnectionCancellation.IsCancellationRequested)
				{
					// Used only for logging; the context's id is preferred over the handler's.
					var connectionId = !context.ConnectionId.IsNullOrEmpty() ? context.ConnectionId : ConnectionId;
					// Waits on the pipe's token, not the connection's. Closing or cancelling the
					// pipe makes this throw `OperationCanceledException`, which ends the loop
					// through the catch below.
					var message = await _requestBuffer.ReceiveAsync(clientPipe.Cancellation.Token)
						.ConfigureAwait(false);
					Utils.Logger.Log(GetLogLevel(),
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Writing message to pipe.",
						_client.Location, connectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
					await clientPipe.WriteBytesAsync(message.ToByteArray()).ConfigureAwait(false);
					if (_requestBuffer.Count == 0 && clientPipe != null)
					{
						await clientPipe.FlushAsync().ConfigureAwait(false);
					}

					Utils.Logger.Log(GetLogLevel(),
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Message sent | Still queued: {requestBufferCount}",
						_client.Location, connectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase, _requestBuffer.Count);
				}

				Utils.Logger.LogDebug("{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Client Removed.",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod());
			}
			catch (Exception ex)
			{
				// Every exit through here only logs, graded by cause: pipe cancellation first,
				// then client cancellation, otherwise the full exception. Nothing is rethrown, and
				// wrappers still queued stay in the shared buffer.
				if (clientPipe.Cancellation?.IsCancellationRequested ?? false)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod} | Pipe Canceled.",
						_client.Location, context.ConnectionId, Protocol, Utils.GetCurrentMethod());
				}
				else if (context.ClientCancellation?.IsCancellationRequested ?? false)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod} | Context Canceled.",
						_client.Location, context.ConnectionId, Protocol, Utils.GetCurrentMethod());
				}
				else
				{
					Utils.Logger.LogWarning(ex,
						"{clientLocation} | {contextConnectionId} | {protocol} | {currentMethod}",
						_client.Location, context.ConnectionId, Protocol, Utils.GetCurrentMethod());
				}
			}
		}

		/// <summary>
		/// Runs the base stop, then waits for the client's disconnected event with no token, so
		/// this does not return until that event is signalled. Any failure is logged, not rethrown,
		/// and the pending-response map is cleared afterwards.
		/// </summary>
		public override async Task StopAsync()
		{
			Utils.Logger.LogDebug(
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | {currentMethod}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), Utils.GetCurrentMethod());
			try
			{
				await base.StopAsync().ConfigureAwait(false);

				// Make sure Client is really disconnected before closing pipe
				await _client.DisconnectedEvent.WaitOneAsync(CancellationToken.None).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {currentMethod}",
					_client.Location, ConnectionId, Utils.GetCurrentMethod());
			}

			// Clearing drops all pending records. A waiter that is still running keeps its own
			// record, and its later `RemoveResponse` simply finds nothing to remove.
			_responseMap?.Clear();
			Utils.Logger.LogTrace("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Done",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
		}

		/// <summary>
		/// Wraps the settings request for the common path. Reading `SettingsResponse` from a
		/// protobuf oneof gives null when the reply holds a different case, so a mismatched reply
		/// yields null.
		/// </summary>
		private async Task<ClientSettingsResponse> SendSettingsRequestMessage(ClientPipe clientPipe,
			ClientSettingsRequest request)
		{
			var response = await SendRequestMessageCommon(clientPipe,
				new HubMessageWrapper() {SettingsRequest = request}).ConfigureAwait(false);
			return response?.SettingsResponse;
		}

		/// <summary>
		/// Shared send-and-wait path used during the handshake. The pipe is passed in explicitly
		/// rather than read from `_clientPipe`. A null pipe, an IO error, a cancellation or any
		/// other exception is logged and turned into null; nothing is rethrown.
		/// </summary>
		private async Task<HubMessageWrapper> SendRequestMessageCommon(ClientPipe clientPipe,
			HubMessageWrapper messageWrapper)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod}",
				_client.Location, clientPipe?.ConnectionId, Protocol, Utils.GetCurrentMethod());
			var startTime = DateTime.UtcNow;
			try
			{
				if (clientPipe == null)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Client pipe is null.",
						_client.Location, clientPipe?.ConnectionId, Protocol, Utils.GetCurrentMethod());
					return null;
				}

				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod}",
					_client.Location, clientPipe?.ConnectionId, Protocol, Utils.GetCurrentMethod());

				// The record is registered before the post. If the order were swapped, a fast
				// reply could reach `UpdateResponseRecord` before the record exists and be dropped
				// as "record not found".
				var responseRecord = AddNewResponse(messageWrapper);
				_requestBuffer.Post(messageWrapper);

				// wait here until signaled or canceled
				return await WaitForResponseAsync(clientPipe, messageWrapper, responseRecord).ConfigureAwait(false);
			}
			catch (System.IO.IOException e)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, clientPipe?.ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
			}
			catch (OperationCanceledException e)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, clientPipe?.ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
			}
			catch (Exception e)
			{
				Utils.Logger.LogWarning(e,
					"{clientLocation} | {clientPipeConnectionId} | {protocol}",
					_client.Location, clientPipe?.ConnectionId, Protocol);
			}
			finally
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Completed in {elapsed}ms.",
					_client.Location, clientPipe?.ConnectionId, Protocol, Utils.GetCurrentMethod(), (DateTime.UtcNow - startTime).TotalMilliseconds);
			}

			return null;
		}

		/// <summary>
		/// `PipeClosed`'s partner handler for incoming bytes. Because it is `async void`, the whole
		/// body is inside a catch-all, so a malformed payload (`ParseFrom` throws on bad protobuf)
		/// or a dispatch failure is logged rather than escaping the event.
		/// </summary>
		private async void OnDataReceived(object sender, PipeEventArgs args)
		{
			var clientPipe = (ClientPipe) sender;
			HubMessageWrapper messageWrapper = null;
			try
			{
				messageWrapper = HubMessageWrapper.Parser.ParseFrom(args.Data);
				if (messageWrapper == null)
				{
					Utils.Logger.LogError(
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Problem parsing message",
						_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod());
					return;
				}

				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {requestId} | {messageType}",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), messageWrapper.Id, messageWrapper.ValueCase);

				// Ignore if we are shutting
				if ((clientPipe.Cancellation?.IsCancellationRequested ?? false) ||
					(_client.Cancellation?.IsCancellationRequested ?? false))
				{
					Utils.Logger.LogWarning(
						"Host | {clientPipeConnectionId} | {currentMethod} | {requestId} | {messageType} | Host stopping. Ignoring.",
						clientPipe.ConnectionId, Utils.GetCurrentMethod(), messageWrapper.Id, messageWrapper.ValueCase);
					return;
				}

				await HandleData(clientPipe, messageWrapper).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Utils.Logger.LogWarning(e,
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {requestId} | {messageType} | Parse Message ",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), messageWrapper?.Id, messageWrapper?.ValueCase);
			}
		}

		/// <summary>
		/// Routes one parsed wrapper by its oneof case. `HubMessageMsg` is treated as unsolicited
		/// stream data and sent to the plugin, with the pipe as the context. An empty wrapper is
		/// logged. Every other case is treated as a reply and queued for `HandleResponses`.
		/// Exceptions are logged so that one bad message does not stop later ones.
		/// </summary>
		private async Task HandleData(ClientPipe clientPipe, HubMessageWrapper messageWrapper)
		{
			var startTime = DateTime.UtcNow;
			try
			{
				if (messageWrapper.ValueCase == HubMessageWrapper.ValueOneofCase.HubMessageMsg)
				{
					var message = messageWrapper.HubMessageMsg;
					// The incoming status is overwritten with `StreamData` before dispatch,
					// whatever the host sent.
					message.Status = MessageStatus.StreamData;
					await _remotePlugin.OnStreamMessageReceived(clientPipe, clientPipe.ConnectionId, message,
						clientPipe.Cancellation).ConfigureAwait(false);
				}
				else if (messageWrapper.ValueCase == HubMessageWrapper.ValueOneofCase.None)
				{
					Utils.Logger.LogError(
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {requestId} | Unexpected type: {messageType}",
						_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), messageWrapper?.Id, messageWrapper.ValueCase);
				}
				else
				{
					Utils.Logger.Log(GetLogLevel(),
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {requestId} | Posting message as response | type: {messageType}",
						_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), messageWrapper?.Id, messageWrapper.ValueCase);
					// Post returns false only when the buffer declines the item. That reply is
					// then logged and never reaches its waiter.
					if (!_responseBuffer.Post(messageWrapper))
					{
						Utils.Logger.LogWarning(
							"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {requestId} | Post failed | type: {messageType}",
							_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), messageWrapper?.Id, messageWrapper.ValueCase);
					}
				}
			}
			catch (Exception e) // protect stream from bad messages
			{
				Utils.Logger.LogWarning(e,
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {requestId} | {messageType}",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), messageWrapper?.Id, messageWrapper?.ValueCase);
			}
			finally
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Leaving | {requestId} | {messageType} | Completed in {elapsed}ms",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), messageWrapper.Id, messageWrapper.ValueCase,
					(DateTime.UtcNow - startTime).TotalMilliseconds);
			}
		}

		/// <summary>
		/// Blocking form. It queues a subscribe request and blocks the calling thread in
		/// `WaitForResponse` until a reply or cancellation arrives. It returns null for no pipe, a
		/// null request, no reply, a reply of another type, or an exception.
		/// </summary>
		public override SubscribeRespsonse Subscribe(SubscribeRequest request)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			try
			{
				var clientPipe = _clientPipe;
				if (clientPipe == null || request == null)

				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Pipe not initialized.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return null;
				}

				var message = new HubMessageWrapper {SubscribeRequestMsg = request};
				var responseRecord = AddNewResponse(message);
				_requestBuffer.Post(message);
				var response = WaitForResponse(clientPipe, message, responseRecord);

				return response?.SubscribeResponseMsg;
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			}

			return null;
		}

		/// <summary>
		/// Uses the current shared pipe as the context; a null pipe yields null through the
		/// overload's check.
		/// </summary>
		public override Task<SubscribeRespsonse> SubscribeAsync(SubscribeRequest request)
		{
			return SubscribeAsync(_clientPipe, request);
		}

		/// <summary>
		/// `context` must be a `ClientPipe` or null. The cast comes before the try, so any other
		/// type throws `InvalidCastException` to the caller instead of returning null.
		/// </summary>
		public override async Task<SubscribeRespsonse> SubscribeAsync(object context, SubscribeRequest request)
		{
			var clientPipe = (ClientPipe) context;
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			var startTime = DateTime.UtcNow;
			try
			{
				if (clientPipe == null || request == null)
				{
					Utils.Logger.LogError(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Request valid: {request} | pipe valid: {clientPipe}",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), request != null, clientPipe != null);
					return null;
				}

				var message = new HubMessageWrapper {SubscribeRequestMsg = request};
				var responseRecord = AddNewResponse(message);
				_requestBuffer.Post(message);
				var response = await WaitForResponseAsync(clientPipe, message, responseRecord).ConfigureAwait(false);

				return response?.SubscribeResponseMsg;
			}
			catch (OperationCanceledException e)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol}",
					_client.Location, ConnectionId, Protocol);
			}
			finally
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Completed in {elapsed}ms.",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), (DateTime.UtcNow - startTime).TotalMilliseconds);
			}

			return null;
		}

		/// <summary>
		/// Sends an unsubscribe request but reads the reply as `SubscribeResponseMsg`, the same
		/// reply type the subscribe methods read.
		/// </summary>
		public override SubscribeRespsonse Unsubscribe(UnsubscribeRequest request)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			try
			{
				var clientPipe = _clientPipe;
				if (clientPipe == null || request == null)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Pipe not initialized.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return null;
				}

				var message = new HubMessageWrapper {UnsubscribeRequestMsg = request};
				var responseRecord = AddNewResponse(message);
				_requestBuffer.Post(message);
				var response = WaitForResponse(clientPipe, message, responseRecord);

				return response?.SubscribeResponseMsg;
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			}

			return null;
		}

		/// <summary>
		/// Async twin of `Unsubscribe`. Each catch returns null directly, and unlike its neighbours
		/// it has no timing log.
		/// </summary>
		public override async Task<SubscribeRespsonse> UnsubscribeAsync(UnsubscribeRequest request)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			SubscribeRespsonse response;
			try
			{
				var clientPipe = _clientPipe;
				if (clientPipe == null || request == null)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Pipe not initialized.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return null;
				}

				var message = new HubMessageWrapper {UnsubscribeRequestMsg = request};
				var responseRecord = AddNewResponse(message);
				_requestBuffer.Post(message);
				var wrapper = await WaitForResponseAsync(clientPipe, message, responseRecord).ConfigureAwait(false);
				response = wrapper?.SubscribeResponseMsg;
			}
			catch (OperationCanceledException e)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
				return null;
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
				return null;
			}

			return response;
		}

		/// <summary>
		/// Returns true only when the reply carries `HubDataMsg` with `BoolValue` set. No pipe, no
		/// reply and errors also give false, so false alone does not prove the message is
		/// unregistered.
		/// </summary>
		public override bool IsMessageRegistered(HubMessage message)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			try
			{
				var clientPipe = _clientPipe;
				if (clientPipe == null || message == null)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Pipe not initialized.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return false;
				}

				var request = new HubMessageWrapper {IsSubscribedMsg = message};
				var responseRecord = AddNewResponse(request);
				_requestBuffer.Post(request);
				var response = WaitForResponse(clientPipe, request, responseRecord);

				return response?.HubDataMsg != null && response.HubDataMsg.BoolValue;
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			}

			return false;
		}

		/// <summary>
		/// Async twin of `IsMessageRegistered`, with the same true-only-on-`BoolValue` rule and
		/// additional timing logging.
		/// </summary>
		public override async Task<bool> IsMessageRegisteredAsync(HubMessage message)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			var startTime = DateTime.UtcNow;
			try
			{
				var clientPipe = _clientPipe;
				if (clientPipe == null || message == null)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Pipe not initialized.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return false;
				}

				var request = new HubMessageWrapper {IsSubscribedMsg = message};
				var responseRecord = AddNewResponse(request);
				_requestBuffer.Post(request);
				var response = await WaitForResponseAsync(clientPipe, request, responseRecord).ConfigureAwait(false);

				return response?.HubDataMsg != null && response.HubDataMsg.BoolValue;
			}
			catch (OperationCanceledException e)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			}
			finally
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Completed in {elapsed}ms.",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), (DateTime.UtcNow - startTime).TotalMilliseconds);
			}

			return false;
		}

		/// <summary>
		/// Returns uint.MaxValue, the error mask, when there is no pipe, no message, no data in the
		/// reply, or an exception.
		/// </summary>
		public override async Task<uint> GetMessageRegistrationMaskAsync(HubMessage message)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			var startTime = DateTime.UtcNow;
			try
			{
				var clientPipe = _clientPipe;
				if (clientPipe == null || message == null)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Pipe not initialized.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return uint.MaxValue;
				}

				// `Uint32Value` is returned as-is, so a host value of `uint.MaxValue` reads the
				// same as the failure result.
				var request = new HubMessageWrapper {GetSubscriptionMaskMsg = message};
				var responseRecord = AddNewResponse(request);
				_requestBuffer.Post(request);
				var response = await WaitForResponseAsync(clientPipe, request, responseRecord).ConfigureAwait(false);

				return response?.HubDataMsg != null ? response.HubDataMsg.Uint32Value : uint.MaxValue;
			}
			catch (OperationCanceledException e)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			}
			finally
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Completed in {elapsed}ms.",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), (DateTime.UtcNow - startTime).TotalMilliseconds);
			}

			return uint.MaxValue;
		}

		/// <summary>
		/// Success means the host answered with StreamData or with MessageStatus.Success. A
		/// missing reply, a cancellation or an error all return false.
		/// </summary>
		public override async Task<bool> PublishEventAsync(HubMessage message, bool waitSent = false)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			try
			{
				var clientPipe = _clientPipe;
				if (clientPipe == null || message == null)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Pipe not initialized.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return false;
				}

				// The event travels as `HubMessageMsg`, the same oneof case that incoming stream
				// data uses. A reply is always awaited before a result is returned.
				var request = new HubMessageWrapper {HubMessageMsg = message};
				var responseRecord = AddNewResponse(request);
				_requestBuffer.Post(request);
				var response = await WaitForResponseAsync(clientPipe, request, responseRecord).ConfigureAwait(false);

				return response?.HubResponseMsg != null &&
					   (response.HubResponseMsg.Status == MessageStatus.StreamData ||
						response.HubResponseMsg.Status == MessageStatus.Success);
			}
			catch (OperationCanceledException e)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			}

			return false;
		}

		/// <summary>
		/// Blocking request. The opening log reads `message.Name` before the try, so a null message
		/// throws `NullReferenceException` to the caller instead of returning null. Otherwise the
		/// result is the reply's `HubResponseMsg`, or null for no pipe, no reply or an error.
		/// </summary>
		public override HubResponse PublishRequest(HubMessage message)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | {messageName} | {messageNotify} | {messageId} ",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id);
			var startTime = DateTime.UtcNow;
			try
			{
				var clientPipe = _clientPipe;
				if (clientPipe == null)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Pipe not initialized.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return null;
				}

				var request = new HubMessageWrapper() {HubMessageMsg = message};
				var responseRecord = AddNewResponse(request);
				_requestBuffer.Post(request);
				var response = WaitForResponse(clientPipe, request, responseRecord);

				return response?.HubResponseMsg;
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			}
			finally
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Completed in {elapsed}ms.",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), (DateTime.UtcNow - startTime).TotalMilliseconds);
			}

			return null;
		}

		/// <summary>
		/// Async twin of `PublishRequest`. A null message likewise throws from the opening log
		/// call, before the try.
		/// </summary>
		public override async Task<HubResponse> PublishRequestAsync(HubMessage message)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | {messageName} | {messageNotify} | {messageId}",
				_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Name, message.Notify, message.Id);

			var startTime = DateTime.UtcNow;
			try
			{
				var clientPipe = _clientPipe;
				if (clientPipe == null)
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Pipe not initialized.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return null;
				}

				var request = new HubMessageWrapper {HubMessageMsg = message};
				var responseRecord = AddNewResponse(request);
				_requestBuffer.Post(request);

				// wait here until signaled or canceled
				var response = await WaitForResponseAsync(clientPipe, request, responseRecord).ConfigureAwait(false);

				return response?.HubResponseMsg;
			}
			catch (OperationCanceledException e)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
			}
			finally
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Completed in {elapsed}ms.",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), (DateTime.UtcNow - startTime).TotalMilliseconds);
			}

			return null;
		}

		/// <summary>
		/// Gives the wrapper a new `ObjectId` string when its Id is empty and keeps any existing
		/// Id. The Id links the reply to the record. If that Id is already pending (for example,
		/// the same wrapper is sent again before its first wait ends), the add fails and an
		/// exception is thrown, which each caller's catch turns into its failure result.
		/// </summary>
		private ResponseRecord AddNewResponse(HubMessageWrapper message)
		{
			if (message.Id.IsNullOrEmpty())
			{
				message.Id = ObjectId.GenerateNewId().ToString();
			}

			// create and post request
			var responseRecord = new ResponseRecord();

			if (!_responseMap.TryAdd(message.Id, responseRecord))
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Failed to add response to map",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);

				throw new Exception("Failed to add response record");
			}

			return responseRecord;
		}

		/// <summary>
		/// Takes the next queued reply. A null item, a cancellation or any other exception gives
		/// null, and `HandleResponses` treats null as a disconnect and stops.
		/// </summary>
		public async Task<HubMessageWrapper> GetNextResponseAsync(CancellationToken cancellation)
		{
			try
			{
				var nextResponse = await _responseBuffer.ReceiveAsync(cancellation).ConfigureAwait(false);
				if (nextResponse == null)
				{
					Utils.Logger.LogError(
						"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Next response was null.",
						_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod());
					return null;
				}

				return nextResponse;
			}
			catch (OperationCanceledException e)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
			}
			catch (Exception e)
			{
				Utils.Logger.LogError("{clientLocation} | {connectionId} | {protocol} | {currentMethod} | Exception: {exception}",
					_client.Location, ConnectionId, Protocol, Utils.GetCurrentMethod(), e.Message);
			}

			return null;
		}

		/// <summary>
		/// Blocks the calling thread on the async wait. `WaitForResponseAsync` catches exceptions
		/// in its own body and returns null instead, so failures here normally surface as a null
		/// result.
		/// </summary>
		private HubMessageWrapper WaitForResponse(ClientPipe clientPipe, HubMessageWrapper message, ResponseRecord responseRecord)
		{
			return WaitForResponseAsync(clientPipe, message, responseRecord).ConfigureAwait(false).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Waits for the record to be signalled and returns its `Response`. It returns null when
		/// the pipe is cancelled, the wait throws, or the record is null. If the loop ends because
		/// the client was cancelled, it returns whatever `Response` holds, possibly null. The
		/// finally block always removes the map entry, whatever the outcome.
		/// </summary>
		private async Task<HubMessageWrapper> WaitForResponseAsync(ClientPipe clientPipe, HubMessageWrapper message, ResponseRecord responseRecord)
		{
			var startTime = DateTime.UtcNow;
			try
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Waiting for response.",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
				if (responseRecord != null)
				{
					while (!_client.Cancellation.IsCancelled() && !clientPipe.Cancellation.IsCancelled())
					{
						// True means `UpdateResponseRecord` set the event. Any other result
						// re-checks the pipe's cancellation and waits again. A cancelled token
						// surfacing as `TaskCanceledException` is caught below and yields null.
						if (await responseRecord.ResponseEvent.WaitOneAsync(clientPipe.Cancellation.Token)
							.ConfigureAwait(false)) break;
						if (clientPipe.Cancellation.IsCancelled())
						{
							Utils.Logger.LogWarning(
								"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Canceled waiting for response due to client connection cancellation.",
								_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
							return null;
						}

						Utils.Logger.Log(GetLogLevel(),
							"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Waiting for response.",
							_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
					}

					return responseRecord.Response;
				}
			}
			catch (TaskCanceledException)
			{
				Utils.Logger.LogWarning(
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Wait canceled while waiting for response",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
			}
			catch (Exception e)
			{
				Utils.Logger.LogWarning(e,
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Exception while waiting for response",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
			}
			finally
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Response done in {elapsed}ms",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase,
					(DateTime.UtcNow - startTime).TotalMilliseconds);
				// clean up Matching Records
				RemoveResponse(clientPipe, message);
			}

			return null;
		}

		/// <summary>
		/// Removes the pending entry for this message. A failed removal is expected once the pipe
		/// is cancelled or `StopAsync` has cleared the map, and is then silent. Otherwise it logs
		/// every key still pending to help trace lost replies. Exceptions are logged and not
		/// rethrown.
		/// </summary>
		private void RemoveResponse(ClientPipe clientPipe, HubMessageWrapper message)
		{
			try
			{
				if (!_responseMap.TryRemove(message.Id, out _) && !clientPipe.Cancellation.IsCancelled())
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | failed to remove response",
						_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
					if (_responseMap.IsEmpty || !_responseMap.ContainsKey(message.Id))
					{
						Utils.Logger.LogWarning(
							"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | No responses in map.",
							_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
					}

					foreach (var key in _responseMap.Keys)
					{
						Utils.Logger.LogWarning(
							"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Pending response: {responseMessageId}",
							_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase, key);
					}
				}
				else
				{
					Utils.Logger.Log(GetLogLevel(),
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | Removed response.",
						_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
				}
			}
			catch (Exception e)
			{
				Utils.Logger.LogWarning(e,
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {messageId} | {messageValueCase} | failed to remove response. ",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), message.Id, message.ValueCase);
			}
		}

		/// <summary>
		/// Reply loop for one pipe. It takes each reply from the shared buffer and hands it to
		/// `UpdateResponseRecord` until the client or pipe is cancelled, a null reply arrives, or
		/// an exception escapes. Whichever way it ends, it then cancels the pipe's source, which
		/// stops the writer loop and every waiter bound to this pipe.
		/// </summary>
		private async Task HandleResponses(ClientPipe clientPipe)
		{
			Utils.Logger.Log(GetLogLevel(),
				"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod}",
				_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod());

			try
			{
				while (!_client.Cancellation.IsCancelled() && !clientPipe.Cancellation.IsCancelled())
				{
					var nextResponse = await GetNextResponseAsync(clientPipe.Cancellation.Token).ConfigureAwait(false);
					if (nextResponse == null)
					{
						Utils.Logger.LogWarning(
							"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Client disconnected.",
							_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod());
						break;
					}

					Utils.Logger.Log(GetLogLevel(),
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {responseId} | Response received | Message Type: {responseValueCase}",
						_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), nextResponse.Id, nextResponse.ValueCase);
					UpdateResponseRecord(clientPipe, nextResponse);
				}

				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Client canceled.",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod());
			}
			catch (Exception e)
			{
				if (clientPipe.Cancellation.IsCancelled())
				{
					Utils.Logger.LogWarning(
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Canceled.",
						_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod());
				}
				else
				{
					Utils.Logger.LogError(e,
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod}",
						_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod());
				}
			}

			try
			{
				Utils.Logger.Log(GetLogLevel(),
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | Canceling: {connectionCancellation}",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), clientPipe.Cancellation?.IsCancellationRequested);
				// Kept in its own try because cancelling a disposed source throws
				// `ObjectDisposedException`. Such a failure is only logged.
				clientPipe.Cancellation.Cancel();
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod}",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod());
			}
		}

		/// <summary>
		/// Fills in the matching record. `Response` and `ResponseTime` are set before the event, so
		/// a woken waiter reads the stored reply. A reply whose Id is not pending (its waiter
		/// already gave up, or the Id is repeated) is logged and dropped. Exceptions are rethrown
		/// only when `Utils.ThrowExceptions` is set, and a rethrow ends `HandleResponses` through
		/// its catch.
		/// </summary>
		private void UpdateResponseRecord(ClientPipe clientPipe, HubMessageWrapper response)
		{
			try
			{
				if (_responseMap.TryGetValue(response.Id, out var record))
				{
					record.ResponseTime = DateTime.UtcNow;
					record.Response = response;
					record.ResponseEvent.Set();
				}
				else
				{
					Utils.Logger.LogError(
						"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {responseId} | record not found",
						_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), response.Id);
				}
			}
			catch (Exception e)
			{
				Utils.Logger.LogError(e,
					"{clientLocation} | {clientPipeConnectionId} | {protocol} | {currentMethod} | {responseId}",
					_client.Location, clientPipe.ConnectionId, Protocol, Utils.GetCurrentMethod(), response.Id);
				if (Utils.ThrowExceptions)
				{
					throw;
				}
			}
		}
	}
}
