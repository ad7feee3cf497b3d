// Stand-in for the Hub agent, which can't be had here. It serves two named pipes (settings in
// standins.json, "Hub"):
//   HostPipe ("EvteTo.Hub.HubHostPipe")  the Hub SDK's protocol: one HubMessageWrapper a frame
//     (4-byte little-endian length, then the message). It answers connect (accepted only with a
//     client certificate it issued, else ProcessRejected), the settings exchange (certificates for
//     the client's location), subscribe and unsubscribe, is-subscribed and the subscription mask,
//     routes events to every other connected client with a matching subscription and requests to
//     the first one that answers, and answers "RequestHmac" itself with a token: HMAC-SHA256 under
//     its key of the connection's location and the requestor app id. It keeps the data cache in
//     memory: the commands $cacheCmd.<action>/<cache>/<data> (SetCacheSettings, Set, Get,
//     DataExists, DeleteData) and, on Set and DeleteData, the event $cacheEvt.DataUpdate/<cache>/
//     <data> with the data and its hash to every subscribed client.
//   SystemIpcPipe ("TaskSchedulerIpcProcessor")  012's IpcHelperLite pipe server: a client-settings
//     request (JSON or base64 protobuf) gets certificates for its location, written as a
//     ClientSettingsResponse to HKLM ...\Tunnel\HubCommunication value HubClientSettings, and the
//     answer true.
// A client certificate is the HMAC-SHA256 under its key of the location and a random client key.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvviNo.Hub.HubApi.Common;
using EvviNo.Hub.HubApi.Hmac;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.CommonUtilities.NamedPipes;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VPNCommon;

namespace StandIns
{
    /// <summary>
    /// Serves Hub clients from memory shared by all connections: AcceptAsync opens a new pipe
    /// instance for each client and starts ServeAsync on it, which reads frames and runs
    /// HandleAsync on a separate task for each one, so replies can go out in a different order than
    /// the requests came in. WriteAsync holds the connection's WriteLock so that frames from those
    /// tasks never interleave. A client has no Id until its connect succeeds, and Subscribers skips
    /// it until then, so it gets no events or requests. A request that waits is offered to one
    /// handler at a time through that handler's Pending; when the handler's pipe closes, ServeAsync
    /// ends each of its waits with Error. Dispose cancels stopping, probes both pipes, closes the
    /// client pipes and waits up to five seconds for the two serving tasks.
    /// </summary>
    public sealed class HubHost : IDisposable
    {
        public class Settings
        {
            public string HostPipe { get; set; }
            public string SystemIpcPipe { get; set; }
            /// <summary>The key, base64, that signs client certificates and HMAC tokens.</summary>
            public string Key { get; set; }
        }

        private sealed class Connection
        {
            public Connection(NamedPipeServerStream pipe)
            {
                Pipe = pipe;
            }

            public NamedPipeServerStream Pipe { get; }
            public SemaphoreSlim WriteLock { get; } = new SemaphoreSlim(1, 1);
            /// <summary>Set once the client is connected.</summary>
            public string Id { get; set; }
            public string Location { get; set; }
            public ConcurrentDictionary<string, RegistrationItem> Subscriptions { get; } = new ConcurrentDictionary<string, RegistrationItem>();
            /// <summary>Requests routed to this client, by message id, waiting for its answer.</summary>
            public ConcurrentDictionary<string, TaskCompletionSource<HubResponse>> Pending { get; } = new ConcurrentDictionary<string, TaskCompletionSource<HubResponse>>();
        }

        public const string HmacRequestName = "RequestHmac";
        private const string CaCertificate = "CN=EvviNo Hub stand-in";

        private readonly Settings settings;
        private readonly byte[] key;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private readonly ConcurrentDictionary<Connection, bool> connections = new ConcurrentDictionary<Connection, bool>();
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, HubData>> caches = new ConcurrentDictionary<string, ConcurrentDictionary<string, HubData>>();
        private readonly ConcurrentDictionary<string, CacheSettings> cacheSettings = new ConcurrentDictionary<string, CacheSettings>();
        private readonly IpcHelperLite systemIpc;
        private readonly Task hosting;
        private readonly Task systemIpcServing;

        public HubHost(Settings settings)
        {
            this.settings = settings;
            key = Convert.FromBase64String(settings.Key);
            systemIpc = new IpcHelperLite(new CommonFileLogger("HubHost.log", Path.Combine(Environment.CurrentDirectory, "Logs")));
            systemIpcServing = systemIpc.RunPipeServer<IpcEntity, IpcResponse>(settings.SystemIpcPipe,
                (name, helper) => Task.FromResult(new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous)),
                OnSystemRequest, false, stopping.Token);
            hosting = Task.Run(AcceptAsync);
        }

        public static Settings Load(string file)
        {
            return JObject.Parse(File.ReadAllText(file))["Hub"].ToObject<Settings>();
        }

        /// <summary>The token that "RequestHmac" answers for a client at this location.</summary>
        public string TokenFor(string location, string requestorAppId)
        {
            return Sign("hmac|" + location + "|" + requestorAppId);
        }

        public void Dispose()
        {
            stopping.Cancel();
            // Mono's pipe servers don't wake from a wait for a client when cancelled: a probe does.
            systemIpc.CheckConnection(settings.HostPipe);
            systemIpc.CheckConnection(settings.SystemIpcPipe);
            foreach (var connection in connections.Keys)
            {
                connection.Pipe.Dispose();
            }

            Task.WaitAll(new[] { hosting, systemIpcServing }, 5000);
        }

        private string Sign(string text)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        private HubCertificate IssueCertificate(string location)
        {
            var clientKey = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(clientKey);
            }

            var certificate = new HubCertificate { CaCert = CaCertificate, ClientKey = Convert.ToBase64String(clientKey) };
            certificate.ClientCert = Sign("cert|" + location + "|" + certificate.ClientKey);
            return certificate;
        }

        private ClientSettingsResponse CreateSettingsResponse(ClientSettingsRequest request)
        {
            return new ClientSettingsResponse
            {
                RequestId = request.RequestId,
                Status = ClientSettingsStatus.Ack,
                Certs = IssueCertificate(request.Location),
                Protocol = new ProtocolSettings { NamedPipes = new NamedPipesProtocolSettings { PipeName = settings.HostPipe } }
            };
        }

        private Task<IpcResponse> OnSystemRequest(IpcEntity request, IpcHelperLite helper)
        {
            ClientSettingsRequest settingsRequest;
            switch (request.IpcTypes)
            {
                case IpcTypes.DeviceSystemIpc:
                    settingsRequest = JsonConvert.DeserializeObject<ClientSettingsRequest>((string)request.RequestObject);
                    break;
                case IpcTypes.HubClientSettingsRequest:
                    settingsRequest = ClientSettingsRequest.Parser.ParseFrom(Convert.FromBase64String((string)request.RequestObject));
                    break;
                default:
                    return Task.FromResult(new IpcResponse(true));
            }

            using (var hubCommunication = Registry.LocalMachine.CreateSubKey(Constants.REGISTRY_LOCATION_HUB_COMMUNICATION))
            {
                hubCommunication.SetValue(Constants.HUB_CLIENT_SETTINGS, CreateSettingsResponse(settingsRequest).ToByteArray(), RegistryValueKind.Binary);
            }

            return Task.FromResult(new IpcResponse(false, true));
        }

        private async Task AcceptAsync()
        {
            while (!stopping.IsCancellationRequested)
            {
                var pipe = new NamedPipeServerStream(settings.HostPipe, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await pipe.WaitForConnectionAsync(stopping.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }

                if (stopping.IsCancellationRequested)
                {
                    pipe.Dispose();
                    break;
                }

                var connection = new Connection(pipe);
                connections[connection] = true;
                _ = Task.Run(() => ServeAsync(connection));
            }
        }

        private async Task ServeAsync(Connection connection)
        {
            try
            {
                byte[] frame;
                while ((frame = await ClientPipe.ReadFrameAsync(connection.Pipe).ConfigureAwait(false)) != null)
                {
                    var wrapper = HubMessageWrapper.Parser.ParseFrom(frame);
                    _ = Task.Run(() => HandleAsync(connection, wrapper));
                }
            }
            catch (Exception)
            {
                // The client went away or the Hub stops.
            }

            connections.TryRemove(connection, out _);
            connection.Pipe.Dispose();
            foreach (var pending in connection.Pending)
            {
                pending.Value.TrySetResult(new HubResponse { Id = pending.Key, Status = MessageStatus.Error, ErrorMessage = "The handler's client disconnected." });
            }
        }

        private async Task HandleAsync(Connection connection, HubMessageWrapper wrapper)
        {
            var reply = new HubMessageWrapper { Id = wrapper.Id };
            switch (wrapper.ValueCase)
            {
                case HubMessageWrapper.ValueOneofCase.ConnectRequestMsg:
                    reply.ConnectResponseMsg = Connect(connection, wrapper.ConnectRequestMsg);
                    break;
                case HubMessageWrapper.ValueOneofCase.SettingsRequest:
                    reply.SettingsResponse = CreateSettingsResponse(wrapper.SettingsRequest);
                    break;
                case HubMessageWrapper.ValueOneofCase.SubscribeRequestMsg:
                    reply.SubscribeResponseMsg = Subscribe(connection, wrapper.SubscribeRequestMsg);
                    break;
                case HubMessageWrapper.ValueOneofCase.UnsubscribeRequestMsg:
                    reply.SubscribeResponseMsg = Unsubscribe(connection, wrapper.UnsubscribeRequestMsg);
                    break;
                case HubMessageWrapper.ValueOneofCase.IsSubscribedMsg:
                    reply.HubDataMsg = new HubData { BoolValue = IsSubscribed(connection, wrapper.IsSubscribedMsg) };
                    break;
                case HubMessageWrapper.ValueOneofCase.GetSubscriptionMaskMsg:
                    reply.HubDataMsg = new HubData { Uint32Value = SubscriptionMask(connection, wrapper.GetSubscriptionMaskMsg) };
                    break;
                case HubMessageWrapper.ValueOneofCase.HubMessageMsg:
                    reply.HubResponseMsg = await PublishAsync(connection, wrapper.HubMessageMsg).ConfigureAwait(false);
                    break;
                case HubMessageWrapper.ValueOneofCase.HubResponseMsg:
                    if (connection.Pending.TryRemove(wrapper.HubResponseMsg.Id, out var pending))
                    {
                        pending.TrySetResult(wrapper.HubResponseMsg);
                    }
                    return;
                default:
                    return;
            }

            await WriteAsync(connection, reply).ConfigureAwait(false);
        }

        private async Task WriteAsync(Connection connection, HubMessageWrapper wrapper)
        {
            await connection.WriteLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await ClientPipe.WriteFrameAsync(connection.Pipe, wrapper.ToByteArray()).ConfigureAwait(false);
                await connection.Pipe.FlushAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A client that went away gets nothing.
            }
            finally
            {
                connection.WriteLock.Release();
            }
        }

        private ConnectResponse Connect(Connection connection, ConnectRequest request)
        {
            var certificate = request.PipeSettings?.Certs;
            if (certificate == null || certificate.ClientCert != Sign("cert|" + request.Location + "|" + certificate.ClientKey))
            {
                return new ConnectResponse { ConnectionState = HostConnectionState.ProcessRejected, ErrorMessage = "No client certificate of this Hub." };
            }

            connection.Location = request.Location;
            connection.Id = Guid.NewGuid().ToString("N");
            return new ConnectResponse { Id = connection.Id, ConnectionState = HostConnectionState.Connected };
        }

        private SubscribeRespsonse Subscribe(Connection connection, SubscribeRequest request)
        {
            var response = new SubscribeRespsonse();
            foreach (var subscription in request.Subscriptions)
            {
                connection.Subscriptions[subscription.Id] = new RegistrationItem(subscription);
                response.Subscriptions.Add(new SubscriptionStatus { Id = subscription.Id, Subscribed = true, ConditionRecord = ConditionRecord(subscription.Condition) });
            }

            return response;
        }

        /// <summary>
        /// A data condition as the client matches it: the hash of the data to match.
        /// </summary>
        private static DataConditionRecord ConditionRecord(DataCondition condition)
        {
            switch (condition?.ValueCase)
            {
                case DataCondition.ValueOneofCase.DataMatch:
                    return new DataConditionRecord { DataMatchHash = condition.DataMatch.CreateHash() };
                case DataCondition.ValueOneofCase.DataNotMatch:
                    return new DataConditionRecord { DataNotMatchHash = condition.DataNotMatch.CreateHash() };
                default:
                    return null;
            }
        }

        private SubscribeRespsonse Unsubscribe(Connection connection, UnsubscribeRequest request)
        {
            var response = new SubscribeRespsonse();
            foreach (var id in request.Ids)
            {
                connection.Subscriptions.TryRemove(id, out _);
                response.Subscriptions.Add(new SubscriptionStatus { Id = id });
            }

            return response;
        }

        /// <summary>
        /// The subscriptions of the other connected clients (at the destination, when one is named)
        /// that match a message name.
        /// </summary>
        private IEnumerable<(Connection Connection, RegistrationItem Subscription)> Subscribers(Connection publisher, string name, string destination)
        {
            return from connection in connections.Keys
                   where connection != publisher && connection.Id != null && (string.IsNullOrEmpty(destination) || connection.Location == destination)
                   from subscription in connection.Subscriptions.Values
                   where subscription.NameMatches(name)
                   select (connection, subscription);
        }

        private bool IsSubscribed(Connection connection, HubMessage message)
        {
            return (message.Name == HmacRequestName && message.Notify == NotifyType.None)
                || Subscribers(connection, message.Name, message.Destination).Any(x => x.Subscription.Notify == message.Notify);
        }

        /// <summary>
        /// Bit 1 &lt;&lt; (notify + 1) for each notify type that the message has subscribers for.
        /// </summary>
        private uint SubscriptionMask(Connection connection, HubMessage message)
        {
            var mask = message.Name == HmacRequestName ? 1u << ((int)NotifyType.None + 1) : 0u;
            foreach (var subscriber in Subscribers(connection, message.Name, message.Destination))
            {
                mask |= 1u << ((int)subscriber.Subscription.Notify + 1);
            }

            return mask;
        }

        private async Task<HubResponse> PublishAsync(Connection publisher, HubMessage message)
        {
            try
            {
                if (message.Name == HmacRequestName && message.Notify == NotifyType.None)
                {
                    var request = message.Content.MessageValue.Unpack<HmacRequest>();
                    var token = new HmacResponse { StatusCode = HmacResponseStatusCode.HmacSuccess, Token = TokenFor(publisher.Location, request.RequestorAppId) };
                    return new HubResponse { Id = message.Id, Status = MessageStatus.Complete, Content = new HubData { MessageValue = Any.Pack(token) } };
                }

                if (message.IsCacheMessage())
                {
                    return await CacheAsync(message).ConfigureAwait(false);
                }

                var handlers = Subscribers(publisher, message.Name, message.Destination)
                    .Where(x => x.Subscription.Notify == message.Notify).Select(x => x.Connection).Distinct().ToList();
                if (!message.Wait)
                {
                    foreach (var handler in handlers)
                    {
                        await SendAsync(handler, message).ConfigureAwait(false);
                    }

                    return new HubResponse { Id = message.Id, Status = MessageStatus.Complete };
                }

                foreach (var handler in handlers)
                {
                    var answer = new TaskCompletionSource<HubResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
                    handler.Pending[message.Id] = answer;
                    if (!connections.ContainsKey(handler))
                    {
                        continue;
                    }

                    await SendAsync(handler, message).ConfigureAwait(false);
                    var response = await answer.Task.ConfigureAwait(false);
                    if (response.IsDone())
                    {
                        return response;
                    }
                }

                // A Before notification that no handler ended lets the request go on.
                return new HubResponse { Id = message.Id, Status = message.Notify == NotifyType.Before ? MessageStatus.NotProcessed : MessageStatus.NotFound };
            }
            catch (Exception exception)
            {
                return new HubResponse { Id = message.Id, Status = MessageStatus.Error, ErrorMessage = exception.Message };
            }
        }

        private async Task<HubResponse> CacheAsync(HubMessage message)
        {
            var command = CacheAction<CacheActionType>.Parse(message.Name);
            var cache = caches.GetOrAdd(command.CacheName, name => new ConcurrentDictionary<string, HubData>());
            var response = new HubResponse { Id = message.Id, Status = MessageStatus.Success };
            switch (command.CommandType)
            {
                case CacheActionType.SetCacheSettings:
                    cacheSettings[command.CacheName] = message.Content.MessageValue.Unpack<CacheSettings>();
                    break;
                case CacheActionType.Set:
                    cache[command.DataName] = message.Content;
                    response.Content = new HubData { StringValue = message.Content.CreateHash() };
                    await DataUpdatedAsync(command.CacheName, command.DataName, message.Content).ConfigureAwait(false);
                    break;
                case CacheActionType.Get:
                    response.Content = cache.TryGetValue(command.DataName, out var data) ? data : null;
                    response.Status = data != null ? MessageStatus.Success : MessageStatus.NotFound;
                    break;
                case CacheActionType.DataExists:
                    response.Status = cache.ContainsKey(command.DataName) ? MessageStatus.Success : MessageStatus.NotFound;
                    break;
                case CacheActionType.DeleteData:
                    // Without a data name the whole cache goes.
                    var names = string.IsNullOrEmpty(command.DataName) ? cache.Keys.ToList() : new List<string> { command.DataName };
                    var deleted = names.Where(name => cache.TryRemove(name, out _)).ToList();
                    response.Status = deleted.Any() ? MessageStatus.Success : MessageStatus.NotFound;
                    foreach (var name in deleted)
                    {
                        await DataUpdatedAsync(command.CacheName, name, null).ConfigureAwait(false);
                    }
                    break;
                default:
                    response.Status = MessageStatus.BadRequest;
                    break;
            }

            return response;
        }

        /// <summary>
        /// Tells every subscribed client, the one that changed the data too, of its new value.
        /// </summary>
        private Task DataUpdatedAsync(string cacheName, string dataName, HubData data)
        {
            var update = new HubMessage { Id = Guid.NewGuid().ToString("N"), Name = CacheAction<CacheEventType>.CreateString(CacheEventType.DataUpdate, cacheName, dataName), Content = data };
            if (data != null)
            {
                update.Properties["hash"] = data.CreateHash();
            }

            return PublishAsync(null, update);
        }

        private Task SendAsync(Connection connection, HubMessage message)
        {
            return WriteAsync(connection, new HubMessageWrapper { Id = Guid.NewGuid().ToString("N"), HubMessageMsg = message });
        }
    }
}
