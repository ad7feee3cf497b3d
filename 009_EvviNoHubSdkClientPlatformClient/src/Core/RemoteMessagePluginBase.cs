using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client.Core
{
    /// <summary>
    /// Base of the plugin that carries a client's messages to the Hub through one protocol's
    /// handler. It keeps the client's registrations and subscribes them at the Hub, again after
    /// every reconnect, and hands the messages that the Hub sends to the client's local handlers.
    /// </summary>
    public abstract class RemoteMessagePluginBase : IStoppable
    {
        private readonly ConcurrentDictionary<string, IMessageRegistration> _registrations = new ConcurrentDictionary<string, IMessageRegistration>();
        private IRemoteMessageHandler _handler;

        public IClient Client { get; private set; }

        public HostConnectionState ConnectionState => _handler?.ConnectionState ?? HostConnectionState.Disconnected;

        public string ConnectionId => _handler?.ConnectionId;

        public event ConnectionChangedEvent ConnectionChanged;

        public event Action<IMessageRegistration> OnSubscribed;

        protected abstract IRemoteMessageHandler CreateHandler();

        /// <summary>
        /// Starts the handler's connection loop; the handler is created once and restarted after a
        /// stop.
        /// </summary>
        public Task OnStartup(IClient client)
        {
            Client = client;
            if (_handler == null)
            {
                _handler = CreateHandler();
                _handler.ConnectionChanged += OnConnectionChanged;
            }

            return _handler.Start();
        }

        /// <summary>
        /// The client drops its handlers when it stops, so the registrations go too.
        /// </summary>
        public Task StopAsync()
        {
            _registrations.Clear();
            return _handler?.StopAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Kept registrations are subscribed now if connected, else when the connection comes up.
        /// </summary>
        public void Subscribe(IMessageRegistration registration)
        {
            _registrations[registration.Id] = registration;
            if (ConnectionState == HostConnectionState.Connected)
            {
                OnSubscribeResponse(_handler.Subscribe(new SubscribeRequest { Subscriptions = { registration.Data } }));
            }
        }

        public async Task SubscribeAsync(IMessageRegistration registration)
        {
            _registrations[registration.Id] = registration;
            if (ConnectionState == HostConnectionState.Connected)
            {
                OnSubscribeResponse(await _handler.SubscribeAsync(new SubscribeRequest { Subscriptions = { registration.Data } }).ConfigureAwait(false));
            }
        }

        public void Unsubscribe(string id)
        {
            if (_registrations.TryRemove(id, out _) && ConnectionState == HostConnectionState.Connected)
            {
                _handler.Unsubscribe(new UnsubscribeRequest { Ids = { id } });
            }
        }

        public async Task UnsubscribeAsync(string id)
        {
            if (_registrations.TryRemove(id, out _) && ConnectionState == HostConnectionState.Connected)
            {
                await _handler.UnsubscribeAsync(new UnsubscribeRequest { Ids = { id } }).ConfigureAwait(false);
            }
        }

        public bool IsMessageRegistered(HubMessage message) => _handler.IsMessageRegistered(message);

        public Task<bool> IsMessageRegisteredAsync(HubMessage message) => _handler.IsMessageRegisteredAsync(message);

        public Task<uint> GetMessageRegistrationMaskAsync(HubMessage message) => _handler.GetMessageRegistrationMaskAsync(message);

        public Task<bool> PublishEventAsync(HubMessage message, bool waitSent = false) => _handler.PublishEventAsync(message, waitSent);

        public Task<HubResponse> PublishRequestAsync(HubMessage message) => _handler.PublishRequestAsync(message);

        /// <summary>
        /// A message the Hub sends runs this client's local handlers only: marked Replayed, the
        /// client neither notifies nor sends it on. Only request handlers answer a request: without
        /// one, the event handlers run and the Hub hears NotProcessed, so that it goes on to its
        /// next handler. A request's response goes back to the Hub.
        /// </summary>
        public async Task OnStreamMessageReceived(object context, string connectionId, HubMessage message, CancellationTokenSource cancellation)
        {
            // The pipe reader goes on reading while the handlers run.
            await Task.Yield();
            try
            {
                var request = message.Wait;
                message.Status = MessageStatus.Replayed;
                var response = new HubResponse { Status = MessageStatus.NotProcessed };
                if (request && _registrations.Values.Any(x => x.MsgType == MessageType.Request && x.Matches(message)))
                {
                    response = await Client.PublishRequestAsync(message).ConfigureAwait(false);
                }
                else
                {
                    await Client.PublishEventAsync(message).ConfigureAwait(false);
                }

                if (request)
                {
                    response.Id = message.Id;
                    await _handler.WriteMessageStreamResponse(context, response).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Utils.Logger.LogError(ex, "{clientLocation} | {connectionId} | {currentMethod} | {messageName} | {messageId}", Client.Location, connectionId, Utils.GetCurrentMethod(), message.Name, message.Id);
            }
        }

        private async Task OnConnectionChanged(bool connected)
        {
            if (connected && _registrations.Any())
            {
                var request = new SubscribeRequest { Subscriptions = { _registrations.Values.Select(x => x.Data) } };
                OnSubscribeResponse(await _handler.SubscribeAsync(request).ConfigureAwait(false));
            }

            var clientNotified = ConnectionChanged?.Invoke(connected);
            if (clientNotified != null)
            {
                await clientNotified.ConfigureAwait(false);
            }
        }

        private void OnSubscribeResponse(SubscribeRespsonse response)
        {
            foreach (var status in response?.Subscriptions ?? Enumerable.Empty<SubscriptionStatus>())
            {
                if (!_registrations.TryGetValue(status.Id, out var registration))
                {
                    continue;
                }

                if (!status.Subscribed)
                {
                    Utils.Logger.LogWarning("{clientLocation} | {currentMethod} | {registrationName} | Not subscribed: {errorMessage}", Client.Location, Utils.GetCurrentMethod(), registration.Name, status.ErrorMessage);
                    continue;
                }

                registration.Condition = status.ConditionRecord;
                OnSubscribed?.Invoke(registration);
            }
        }
    }
}
