/*
 * Keeps an IClient connected by supplying it with client settings, either loaded from storage
 * through delegates the caller sets or requested from a remote source and then polled for a
 * matching response. StartAsync starts the client and runs ConnectionRetryHandler, which waits on
 * the client's disconnected and connected events and, after each disconnect, fetches settings
 * through GetClientSettingsAsync and copies changed protocol and security sections onto the
 * client's settings. Stored settings are tried first and cleared when unusable, and a fresh
 * request is forced on every tenth attempt. The fields lastBadSettings, certsNeeded and
 * lastStoredSettings carry state between these calls, so stored settings that led to a rejection
 * are skipped and unchanged settings are not announced twice. Each delegate may be left null, in
 * which case its step is skipped or returns null.
 */
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;
using Google.Protobuf;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.Core
{
    /// <summary>
    /// Implements IClientConnectionHelper for one client and one IPC protocol, both fixed at
    /// construction.
    /// </summary>
    public class ClientConnectionHelper : IClientConnectionHelper
    {
        /// <summary>
        /// Protocol checked in stored settings and sent in each settings request, so only settings
        /// for this protocol are accepted or asked for.
        /// </summary>
        public IpcProtocol Protocol { get; private set; }
        /// <summary>
        /// Seconds to wait for a connection after settings are applied, before the next retry;
        /// converted to milliseconds for the delay timers, so the default 5 gives 5000 ms.
        /// </summary>
        public int RetryIntervalSeconds { get; set; } = RetryIntervalSecondsDefault;
        public const int RetryIntervalSecondsDefault = 5;

        /// <summary>
        /// Sends a settings request and reports whether it was sent; without it no remote request
        /// is made.
        /// </summary>
        public ClientSettingsRequestNeededEvent OnClientSettingsRequestNeeded { get; set; }
        /// <summary>
        /// Polled for the response to a sent request; it may return null until a response arrives.
        /// </summary>
        public GetClientSettingsResponseEvent OnGetClientSettingsResponse { get; set; }
        /// <summary>
        /// Told about newly received settings, only when they differ from the last ones announced.
        /// </summary>
        public ClientSettingsAvailableEvent OnClientSettingsAvailable { get; set; }
        /// <summary>
        /// Loads previously stored settings; when null, stored settings are never consulted.
        /// </summary>
        public LoadStoredClientSettingsEvent OnLoadStoredClientSettingsEvent { get; set; }
        /// <summary>
        /// Removes stored settings that were found unusable; when null, bad stored settings are
        /// neither cleared nor recorded as bad.
        /// </summary>
        public ClearStoredClientSettingsEvent OnClearStoredSettingsEvent { get; set; }

        /// <summary>
        /// Copied into the security section of every settings object this helper returns,
        /// overriding any stored value.
        /// </summary>
        public bool DisableAdmin { get; set; }

        readonly IClient hubClient;
        /// <summary>
        /// Cancelled by the token given to StartAsync or by the client's own cancellation; stops
        /// the retry loop.
        /// </summary>
        CancellationTokenSource cancellation;
        /// <summary>
        /// The running retry loop; StartAsync uses it to refuse a second start while it is still
        /// running.
        /// </summary>
        Task connectionHelperTask;

        /// <summary>
        /// Serialized settings known to have failed; stored settings with identical bytes are
        /// rejected and cleared. Reset to null once a connection succeeds.
        /// </summary>
        ByteString lastBadSettings;
        /// <summary>
        /// Set after the client is seen pending approval; from then on stored settings without a
        /// client certificate are not accepted. Nothing shown resets it.
        /// </summary>
        bool certsNeeded;
        /// <summary>
        /// Serialized form of the settings last passed to OnClientSettingsAvailable, used to avoid
        /// announcing the same settings twice.
        /// </summary>
        ByteString lastStoredSettings;
        
        public ClientConnectionHelper(IClient hubClient, IpcProtocol protocol)
        {
            this.hubClient = hubClient;
            Protocol = protocol;
        }

        public IClient Client => hubClient;

        /// <summary>
        /// Runs until the retry loop ends, so awaiting this call lasts for the life of the
        /// connection; errors are logged, not thrown.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellation)
        {
            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod}", hubClient.Location,
                    Utils.GetCurrentMethod());

            // A second call while the loop is running returns at once instead of starting a second
            // loop over the same client.
            if (connectionHelperTask != null && !connectionHelperTask.IsCompleted)
            {
                Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Already started.", hubClient.Location,
                    Utils.GetCurrentMethod());
                return;
            }

            // A new source per start, so a previous cancellation does not stop a restarted loop.
            this.cancellation = new CancellationTokenSource();
            // The parameter here is the caller's token, which shadows the field; cancelling it
            // cancels the helper's own source.
            cancellation.Register(() => this.cancellation.Cancel());

            try
            {
                // Location is taken from the settings first because every log line and settings
                // request below reads hubClient.Location.
                hubClient.Location = hubClient.Settings.Location;

                // Link client cancellation with connection handler cancellation.
                if (hubClient.Cancellation.Token != cancellation)
                {
                    // Do not dispose.
                    hubClient.Cancellation.Token.Register(() => this.cancellation.Cancel());
                }

                // Not awaited here; the retry loop awaits it only after a disconnect, once it has
                // new settings to apply.
                var clientStartTask = hubClient.StartAsync();

                connectionHelperTask = ConnectionRetryHandler(clientStartTask);
                await connectionHelperTask.ConfigureAwait(false);
                
            }
            catch (Exception e)
            {
                Utils.Logger.LogError(e, "{clientLocation} | ClientConnectionHelper | {currentMethod}",
                    hubClient.Location, Utils.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Returns stored settings when allowed and usable, else sends a request and waits up to
        /// timeout for the reply; null on any failure. forceNew skips storage so a fresh request is
        /// made even when usable settings are stored.
        /// </summary>
        public async Task<ClientSettings> GetClientSettingsAsync(TimeSpan timeout, bool forceNew = false)
        {
            try
            {
                if (!forceNew
                    && OnLoadStoredClientSettingsEvent != null)
                {
                    // A single non-waiting attempt; null falls through to a remote request.
                    var storedSettings = await GetExistingClientSettingsAsync().ConfigureAwait(false);
                    if (storedSettings != null)
                        return storedSettings;
                }

                return await SendSettingsRequestAsync(timeout).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Utils.Logger.LogError(e, "{clientLocation} | ClientConnectionHelper | {currentMethod}",
                    hubClient.Location, Utils.GetCurrentMethod());
            }

            // Reached only after an exception, which is logged rather than rethrown.
            return null;
        }

        /// <summary>
        /// Calls without waiting.
        /// </summary>
        public Task<ClientSettings> GetExistingClientSettingsAsync()
        {
            // A zero timeout still gives exactly one attempt, because the loop below tests the
            // timeout only after its body.
            return WaitForExistingClientSettingsAsync(TimeSpan.Zero);
        }

        /// <summary>
        /// Polls the load delegate every 250 ms until timeout and returns the first stored settings
        /// that carry settings for Protocol, carry a client certificate when certsNeeded is set,
        /// and do not match lastBadSettings. Rejected stored settings are cleared through
        /// OnClearStoredSettingsEvent when it is set. Returns null when nothing usable is found in
        /// time or no load delegate is set.
        /// </summary>
        public async Task<ClientSettings> WaitForExistingClientSettingsAsync(TimeSpan timeout)
        {
            if (OnLoadStoredClientSettingsEvent == null)
            {
                Utils.Logger.LogError("{clientLocation} | ClientConnectionHelper | {currentMethod} | No load stored settings handler available.", hubClient.Location, Utils.GetCurrentMethod());
                return null;
            }

            var timer = new System.Diagnostics.Stopwatch();
            timer.Start();

            do
            {
                try
                {
                    Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Attempting to load stored settings.", hubClient.Location, Utils.GetCurrentMethod());
                    var existingSettings = await OnLoadStoredClientSettingsEvent().ConfigureAwait(false);
                    if (existingSettings == null)
                    {
                        Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | No stored settings found.", hubClient.Location, Utils.GetCurrentMethod());
                    }
                    else
                    {
                        // Compared as bytes, since lastBadSettings holds serialized settings.
                        var existingBytes = existingSettings.ToByteString();
                        if (existingBytes.Equals(lastBadSettings))
                        {
                            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Existing settings matches last bad settings.", hubClient.Location, Utils.GetCurrentMethod());
                        }
                        else if (existingSettings.ProtocolSettingsAvailable(Protocol)
                            && (!certsNeeded || existingSettings.HasClientCert()))
                        {
                            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Found existing settings.", hubClient.Location, Utils.GetCurrentMethod());
                            // The stored value is replaced so only this helper's DisableAdmin
                            // decides.
                            existingSettings.Security.DisableAdmin = DisableAdmin;
                            return existingSettings;
                        }
                        else
                        {
                            if (OnClearStoredSettingsEvent != null)
                            {
                                Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | Existing settings do not contain valid protocol settings.", hubClient.Location, Utils.GetCurrentMethod());
                                // Recorded as bad only when it can also be cleared, so later reads
                                // of the same bytes take the mismatch branch above.
                                lastBadSettings = existingSettings.ToByteString();
                            }
                        }

                        // Reached for stored settings that matched lastBadSettings or failed the
                        // protocol or certificate check; accepted settings have returned already.
                        if (OnClearStoredSettingsEvent != null)
                        {
                            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Clearing existing settings.", hubClient.Location, Utils.GetCurrentMethod());
                            await OnClearStoredSettingsEvent().ConfigureAwait(false);
                        }
                        else
                        {
                            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | No clear settings delegate set.", hubClient.Location, Utils.GetCurrentMethod());
                        }

                    }
                }
                catch (Exception e)
                {
                    // Errors from the delegates are logged and the poll carries on until timeout.
                    Utils.Logger.LogError(e, "{clientLocation} | ClientConnectionHelper | {currentMethod}", hubClient.Location, Utils.GetCurrentMethod());
                }

                // Sleeps only when a full 250 ms still fits before timeout; with a 10 second
                // timeout that is roughly forty attempts.
                if (timer.Elapsed + TimeSpan.FromMilliseconds(250) < timeout)
                {
                    await Task.Delay(250).ConfigureAwait(false);
                    Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Retrying. {duration} until timeout.", hubClient.Location, Utils.GetCurrentMethod(), (timeout - timer.Elapsed).TotalSeconds);
                }

            } while (timer.Elapsed < timeout);

            return null;
        }

        /// <summary>
        /// Loops once per disconnect: marks the settings that led to a rejection as bad, fetches
        /// settings, applies any that differ from the client's current ones, then waits for the
        /// client to connect or for the retry interval to pass. Ends when the disconnect wait
        /// returns false or either cancellation is requested; cancellation is logged as
        /// information, other errors as errors.
        /// </summary>
        async Task ConnectionRetryHandler(Task clientStartTask)
        {
            try
            {
                // Holds the settings fetched on the previous pass, so a rejection seen now can be
                // blamed on them.
                ClientSettings settings = null;
                var token = cancellation.Token;

                // With usable protocol settings already present, the client gets one retry
                // interval to connect before any settings are fetched.
                if (hubClient.Settings.ProtocolSettingsAvailable(Protocol))
                {
                    // Wait a short time for settings to take effect before going into retry loop.
                    using (var delayCTS = new CancellationTokenSource(RetryIntervalSeconds*1000))
                    {
                        Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Protocol settings available. Waiting up to {retryIntervalSeconds} seconds seconds for connection before entering retry loop.",
                            hubClient.Location, Utils.GetCurrentMethod(), RetryIntervalSeconds);
                        // Either the connected event or the timer ends the wait; the timer never
                        // throws here because WhenAny only returns the finished task.
                        await Task.WhenAny(hubClient.ConnectedEvent.WaitOneAsync(hubClient.Cancellation.Token), delayCTS.WhenCanceled()).ConfigureAwait(false);
                    }
                }

                Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Entering wait for disconnect loop. Current connection state: {connectionState}",
                    hubClient.Location, Utils.GetCurrentMethod(), hubClient.ConnectionState);
                // Counts fetches since the last successful connection; reset on connect.
                int getClientSettingsAsyncCallCount = 0;
                // Each pass starts only when the client reports a disconnect, including a first
                // connection that never happened.
                while (await hubClient.DisconnectedEvent.WaitOneAsync(token).ConfigureAwait(false)
                    && hubClient.Cancellation?.IsCancellationRequested == false
                    && !token.IsCancellationRequested)
                {
                    if (hubClient.ConnectionState == HostConnectionState.PendingApproval)
                    {
                        Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Pending settings seen indicating certs are probably needed.", hubClient.Location, Utils.GetCurrentMethod());
                        // A pending approval is taken to mean the remote side wants a client
                        // certificate, which tightens the stored settings check from here on.
                        certsNeeded = true;
                    }

                    var rejected = hubClient.ConnectionState == HostConnectionState.Rejected;

                    Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | settings: {settings}, rejected: {rejectedConnection}, certs: {hasCerts}", hubClient.Location, Utils.GetCurrentMethod(), settings != null, rejected, hubClient.Settings?.Security?.Certs != null);
                    // Only settings that carried certificates and were still rejected are marked
                    // bad, so the next stored read with the same bytes is cleared instead of
                    // reused.
                    if (settings != null && rejected && hubClient.Settings.Security.Certs != null)
                    {
                        Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | setting last bad settings.", hubClient.Location, Utils.GetCurrentMethod());
                        lastBadSettings = settings.ToByteString();
                    }

                    // Rejection waits twice RejectedConnectionInterval, taken as milliseconds by
                    // the timer below; any other disconnect waits RetryIntervalSeconds, for
                    // example 5 seconds as 5000 ms.
                    int retryInterval = rejected ? RemoteMessageHandlerBase.RejectedConnectionInterval * 2 : RetryIntervalSeconds * 1000;
                    Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Disconnected (or never connected). Attempting load settings. Connection state: {connectionState}. Cancelling: {clientCancellation}",
                        hubClient.Location, Utils.GetCurrentMethod(), hubClient.ConnectionState, hubClient.Cancellation.IsCancellationRequested);
                    // forceNew is true on calls 10, 20, 30 and so on since the last connection, so
                    // stored settings that keep failing without being rejected are bypassed now
                    // and then for a fresh request.
                    settings = await GetClientSettingsAsync(TimeSpan.FromSeconds(10), (++getClientSettingsAsyncCallCount % 10) == 0).ConfigureAwait(false);

                    if (settings == null)
                    {
                        Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | Failed to load existing or get new settings. ConnectionState: {connectionState}. Client started: {started}, Client canceled: {clientCancellation}", hubClient.Location, Utils.GetCurrentMethod(), hubClient.ConnectionState, hubClient.Started, hubClient.Cancellation.IsCancellationRequested);
                    }
                    else if (settings.ToByteString() == hubClient.Settings.ToByteString())
                    {
                        Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | New settings same as previous. ConnectionState: {connectionState}. Client started: {started}, Client canceled: {clientCancellation}", hubClient.Location, Utils.GetCurrentMethod(), hubClient.ConnectionState, hubClient.Started, hubClient.Cancellation.IsCancellationRequested);
                    }
                    else
                    {
                        Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Settings updated. Settings: {settings}",
                            hubClient.Location, Utils.GetCurrentMethod(), hubClient.Settings.Protocol.ObjectToJson());

                        // The old settings are locked down so assigning a new object does not propagate the changes.
                        hubClient.Settings.Protocol = settings.Protocol;
                        // Protocol and Security are assigned onto the existing settings object
                        // rather than replacing it, as the comment above explains.
                        hubClient.Settings.Security = settings.Security;
                    }

                    // Already connected means the new settings are not waited on; the loop goes
                    // straight back to waiting for the next disconnect.
                    if (hubClient.ConnectionState != HostConnectionState.Connected)
                    {
                        Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Waiting for client to finish startup.", hubClient.Location, Utils.GetCurrentMethod());
                        // Applying settings is pointless until the client's own start has
                        // finished; after the first pass this task is complete and returns at
                        // once.
                        await clientStartTask.ConfigureAwait(false);
                        // retryInterval is in milliseconds, so it is divided by 1000 for the log.
                        Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Waiting up to {retryInterval} seconds for connection before next retry.", hubClient.Location, Utils.GetCurrentMethod(), retryInterval / 1000);
                        using (var delayCTS = new CancellationTokenSource(retryInterval))
                        {
                            await Task.WhenAny(hubClient.ConnectedEvent.WaitOneAsync(hubClient.Cancellation.Token), delayCTS.WhenCanceled()).ConfigureAwait(false);
                            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Waiting complete. Connection state: {connectionState}", hubClient.Location, Utils.GetCurrentMethod(), hubClient.ConnectionState);

                            // A successful connection proves the current settings good, so the
                            // bad-settings mark and the forced-refresh counter are both reset.
                            if (hubClient.ConnectionState == HostConnectionState.Connected)
                            {
                                if (lastBadSettings != null)
                                {
                                    Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | clearing last bad settings.", hubClient.Location, Utils.GetCurrentMethod());
                                    lastBadSettings = null;
                                }
                                getClientSettingsAsyncCallCount = 0;
                            }
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                Utils.Logger.LogInformation("{clientLocation} | ClientConnectionHelper | {currentMethod} | Connection helper cancelled.", hubClient.Location, Utils.GetCurrentMethod());
            }
            catch (Exception e)
            {
                Utils.Logger.LogError(e, "{clientLocation} | ClientConnectionHelper | {currentMethod}", hubClient.Location, Utils.GetCurrentMethod());
            }

            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Leaving", hubClient.Location, Utils.GetCurrentMethod());
        }

        /// <summary>
        /// Builds a request with a fresh ObjectId string as RequestId, the client location and
        /// Protocol, always asking for certificates, and hands it to OnClientSettingsRequestNeeded.
        /// Returns the request only when the delegate reports it as sent; null when the delegate is
        /// missing, declines or throws.
        /// </summary>
        async Task<ClientSettingsRequest> SendClientSettingsRequestAsync()
        {
            try
            {
                if (OnClientSettingsRequestNeeded == null)
                {
                    Utils.Logger.LogError("{clientLocation} | ClientConnectionHelper | {currentMethod} | ClientSettingsRequestNeeded is null",
                        hubClient.Location, Utils.GetCurrentMethod());
                    return null;
                }

                // The id ties the later response to this request; WaitForResponseAsync drops any
                // response with a different id.
                var requestId = ObjectId.GenerateNewId().ToString();

                Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | ClientSettingsRequestNeeded Called. RequestId: {requestId}",
                    hubClient.Location, Utils.GetCurrentMethod(), requestId);

                var settingsRequest = new ClientSettingsRequest
                {
                    RequestId = requestId,
                    Location = hubClient.Location,
                    ProtocolType = Protocol,
                    IncludeCerts = true
                };

                Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Sending settings request | RequestId: {requestId}",
                    hubClient.Location, Utils.GetCurrentMethod(), settingsRequest.RequestId);
                if (await OnClientSettingsRequestNeeded(settingsRequest).ConfigureAwait(false))
                {
                    return settingsRequest;
                }

                Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | Failed to send settings request | RequestId: {requestId}",
                    hubClient.Location, Utils.GetCurrentMethod(), settingsRequest.RequestId);
            }
            catch (Exception e)
            {
                Utils.Logger.LogError(e, "{clientLocation} | ClientConnectionHelper | {currentMethod}", hubClient.Location, Utils.GetCurrentMethod());
            }

            return null;
        }

        /// <summary>
        /// Both delegates are required because a request that is sent must also be polled for its
        /// response.
        /// </summary>
        async Task<ClientSettings> SendSettingsRequestAsync(TimeSpan timeout)
        {
            if (OnClientSettingsRequestNeeded == null
                || OnGetClientSettingsResponse == null)
            {
                Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Settings request and/or response handlers not set. Not sending request.", hubClient.Location, Utils.GetCurrentMethod());
                return null;
            }

            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Sending settings request.", hubClient.Location, Utils.GetCurrentMethod());
            var settingsRequest = await SendClientSettingsRequestAsync().ConfigureAwait(false);
            if (settingsRequest == null)
            {
                Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | Problem sending the request.", hubClient.Location, Utils.GetCurrentMethod());
                return null;
            }

            return await WaitForSettingsAsync(settingsRequest, timeout).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns a response into ClientSettings for the client location, with DisableAdmin from
        /// this helper and certificates only when the response has them. Announces the result
        /// through OnClientSettingsAvailable only when its bytes differ from the last announced
        /// ones, but returns it either way.
        /// </summary>
        async Task<ClientSettings> WaitForSettingsAsync(ClientSettingsRequest settingsRequest, TimeSpan timeout)
        {
            var settingsResponse = await WaitForResponseAsync(settingsRequest, timeout).ConfigureAwait(false);
            if (settingsResponse == null)
            {
                Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | Response is null. Client probably stopping. RequestId: {requestId}",
                    hubClient.Location, Utils.GetCurrentMethod(), settingsRequest.RequestId);
                return null;
            }

            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Settings received. Calling update settings callback. RequestId: {requestId}",
                hubClient.Location, Utils.GetCurrentMethod(), settingsResponse.RequestId);
            var settings = new ClientSettings
            {
                Location = hubClient.Location,
                Protocol = settingsResponse.Protocol,
                Security = new ClientSecurity
                {
                    DisableAdmin = DisableAdmin,
                }
            };

            if (settingsResponse.Certs != null)
            {
                settings.Security.Certs = settingsResponse.Certs;
                Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Settings contain certs. RequestId: {requestId}",
                    hubClient.Location, Utils.GetCurrentMethod(), settingsResponse.RequestId);
            }

            var settingsBS = settings.ToByteString();
            // ByteString compares content here, so an equal response received again is not
            // announced twice.
            if (lastStoredSettings != settingsBS
                && OnClientSettingsAvailable != null)
            {
                Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Settings are new. RequestId: {requestId}",
                   hubClient.Location, Utils.GetCurrentMethod(), settingsResponse.RequestId);
                // Updated before the delegate runs, so a delegate that throws still leaves these
                // settings counted as announced.
                lastStoredSettings = settingsBS;
                await OnClientSettingsAvailable(settings).ConfigureAwait(false);
                Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Settings updated. RequestId: {requestId}",
                    hubClient.Location, Utils.GetCurrentMethod(), settingsResponse.RequestId);
            }

            return settings;
        }

        /// <summary>
        /// Polls OnGetClientSettingsResponse every 250 ms, with no delay before the first try,
        /// until a response with the matching RequestId arrives, the client's cancellation is
        /// requested or timeout passes. Exceptions from the delegate are logged and polling
        /// continues. Returns null on cancellation or timeout.
        /// </summary>
        async Task<ClientSettingsResponse> WaitForResponseAsync(ClientSettingsRequest settingsRequest, TimeSpan timeout)
        {
            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | RequestId: {requestId} | Waiting for settings response. Begin.",
                    hubClient.Location, Utils.GetCurrentMethod(),
                    settingsRequest.RequestId);

            var attempt = 0;
            var timer = new System.Diagnostics.Stopwatch();
            timer.Start();

            while (!hubClient.Cancellation.IsCancellationRequested
                && timer.Elapsed < timeout)
            {
                try
                {
                    if (attempt > 0)
                        await Task.Delay(250).ConfigureAwait(false);

                    var response = await OnGetClientSettingsResponse(settingsRequest).ConfigureAwait(false);
                    if (response != null)
                    {
                        // A response for some other request is discarded and polling continues
                        // rather than returning wrong settings.
                        if (response.RequestId != settingsRequest.RequestId)
                        {
                            Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | Settings response request id '{requestId}' does not match settings request | RequestId: {requestId}",
                                hubClient.Location, Utils.GetCurrentMethod(),
                                response?.RequestId, settingsRequest.RequestId);
                            response = null;
                        }

                        if (response != null)
                        {
                            Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | Settings response received | RequestId: {requestId}",
                                hubClient.Location, Utils.GetCurrentMethod(),
                                settingsRequest.RequestId);
                            return response;
                        }
                    }
                    else if (attempt % 8 == 0)
                    {
                        Utils.Logger.LogDebug("{clientLocation} | ClientConnectionHelper | {currentMethod} | No settings response received yet. {duration} seconds remaining. RequestId: {requestId}",
                                hubClient.Location, Utils.GetCurrentMethod(),
                                (timeout - timer.Elapsed).TotalSeconds, settingsRequest.RequestId);
                    }
                }
                catch (TaskCanceledException)
                {
                    Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | RequestId: {requestId} | Wait cancelled. Client is stopping.",
                        hubClient.Location, Utils.GetCurrentMethod(), settingsRequest.RequestId);
                }
                catch (Exception e)
                {
                    Utils.Logger.LogError(e, "{clientLocation} | ClientConnectionHelper | {currentMethod} | RequestId: {requestId} | Exception parsing response",
                        hubClient.Location, Utils.GetCurrentMethod(), settingsRequest.RequestId);
                }

                attempt++;
            }

            // Cancellation is checked before the timeout so a stopping client is reported as such
            // even when time has also run out.
            if (hubClient.Cancellation.IsCancellationRequested)
            {
                Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | Exiting early. | RequestId: {requestId}",
                        hubClient.Location, Utils.GetCurrentMethod(),
                        settingsRequest.RequestId);
                return null;
            }

            if (timer.Elapsed >= timeout)
            {
                Utils.Logger.LogWarning("{clientLocation} | ClientConnectionHelper | {currentMethod} | Timed out waiting for response. | RequestId: {requestId}",
                     hubClient.Location, Utils.GetCurrentMethod(), settingsRequest.RequestId);
            }

            return null;
        }
    }
}
