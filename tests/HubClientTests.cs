/*
 * Tests Hub SDK messaging between two clients that share one HubHost: events, requests with before
 * and after notifications, requests nobody answers, subscription types, and the data cache. xUnit
 * creates the Hub fixture once for the class. It connects a Publisher and a Handler, and stops
 * both before disposing the host. Each test gets a fresh class instance over the same two IClient
 * objects, so handlers registered in one test stay on those clients for the rest of the class.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.Client;
using Google.Protobuf.WellKnownTypes;
using StandIns;
using VPNCommon.Hmac;
using Xunit;
using static TunnelClient.Tests.HmacHelperTests;

namespace TunnelClient.Tests
{
    /// <summary>
    /// The Hub SDK's calls between two clients, a publisher and a handler, connected to the Hub
    /// stand-in on pipes of this class. The clients come without certificates and get them in the
    /// SDK's settings exchange with the Hub. Each test uses message and cache names of its own.
    /// </summary>
    public class HubClientTests : IClassFixture<HubClientTests.Hub>
    {
        public sealed class Hub : IDisposable
        {
            private readonly HubHost host;

            public Hub()
            {
                var settings = HubHost.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standins.json"));
                // Pipe names of this class keep this host apart from the pipe names in
                // standins.json, which HmacHelperTests uses.
                settings.HostPipe = "HubClientTests.Host";
                settings.SystemIpcPipe = "HubClientTests.System";
                host = new HubHost(settings);
                // Both clients connect at once, and .Result blocks because a fixture constructor
                // can't be async. A failed Assert inside ConnectAsync surfaces here wrapped in an
                // AggregateException.
                var clients = Task.WhenAll(ConnectAsync("Publisher", settings.HostPipe), ConnectAsync("Handler", settings.HostPipe)).Result;
                // WhenAll keeps argument order, so index 0 is the Publisher and index 1 the
                // Handler.
                Publisher = clients[0];
                Handler = clients[1];
            }

            public HubCommunicationClient Publisher { get; }

            public HubCommunicationClient Handler { get; }

            private static async Task<HubCommunicationClient> ConnectAsync(string location, string pipeName)
            {
                var client = new HubCommunicationClient();
                var settings = new ClientSettings { Location = location, Protocol = new ProtocolSettings { NamedPipes = new NamedPipesProtocolSettings { PipeName = pipeName } } };
                Assert.True(await client.ConnectAsync(settings));
                return client;
            }

            public void Dispose()
            {
                // The clients are stopped and awaited first; only then is the host disposed.
                Task.WaitAll(Publisher.StopAsync(), Handler.StopAsync());
                host.Dispose();
            }
        }

        private readonly IClient publisher;
        private readonly IClient handler;
        /// <summary>
        /// Passed as the owning plugin of every handler a test registers.
        /// </summary>
        private readonly TestPlugin plugin = new TestPlugin();

        public HubClientTests(Hub hub)
        {
            publisher = hub.Publisher.Client;
            handler = hub.Handler.Client;
        }

        /// <summary>
        /// Fails the test if the task isn't done within 10 seconds instead of letting it hang. The
        /// second await then returns the result or rethrows the task's exception.
        /// </summary>
        private static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return await task;
        }

        [Fact]
        public async Task EventReachesAnotherClientsHandlersUntilUnregistered()
        {
            var greetings = new ConcurrentQueue<string>();
            var greeted = new TaskCompletionSource<string>();
            // The returned id lets the test unregister just this typed handler later, leaving the
            // untyped observer in place.
            var id = await handler.RegisterEventHandlerAsync<string>(plugin, "Greeting", (messageId, text) =>
            {
                greetings.Enqueue(text);
                greeted.TrySetResult(text);
                return Task.CompletedTask;
            });
            HubEventHandler observer = message => Task.CompletedTask;
            Assert.NotNull(await handler.RegisterEventHandlerAsync(plugin, "Greeting", observer));
            // Registering the same delegate under the same name a second time gives null, where
            // the first registration gave an id.
            Assert.Null(await handler.RegisterEventHandlerAsync(plugin, "Greeting", observer));
            var typed = new StringValueHandler();
            // Receives the StringValue event published below, which names no message.
            await typed.OnStartup(handler);

            Assert.True(await publisher.PublishEventAsync("Greeting", "hello"));
            Assert.Equal("hello", await Within(greeted.Task));
            Assert.True(await publisher.PublishEventAsync(new StringValue { Value = "typed" }));
            Assert.Equal("typed", await Within(typed.Received.Task));

            Assert.True(await handler.UnRegisterHandlerAsync(id));
            Assert.True(await publisher.PublishEventAsync("Greeting", "again"));
            // The half-second pause gives 'again' time to arrive, so a queue holding only 'hello'
            // shows the unregistered handler got nothing more.
            await Task.Delay(500);
            Assert.Equal(new[] { "hello" }, greetings);
        }

        [Fact]
        public async Task RequestIsAnsweredByAnotherClientsHandlerWithBeforeAndAfter()
        {
            var notifications = new ConcurrentQueue<string>();
            var after = new TaskCompletionSource<bool>();
            // Uppercases the text; this result is the answer the publisher gets.
            await handler.RegisterRequestHandlerAsync<string, string>(plugin, "Echo", (messageId, text) => Task.FromResult(text.ToUpperInvariant()));
            await handler.RegisterEventHandlerAsync(plugin, "Echo", message =>
            {
                notifications.Enqueue("observed");
                return Task.CompletedTask;
            });
            // The Before handler answers NotProcessed, and the request still reaches the main
            // handler, as the 'HELLO' answer below shows.
            await handler.RegisterRequestHandlerAsync(plugin, "Echo", message =>
            {
                notifications.Enqueue("before");
                return Task.FromResult(new HubResponse { Id = message.Id, Status = MessageStatus.NotProcessed });
            }, NotifyType.Before);
            await handler.RegisterEventHandlerAsync(plugin, "Echo", message =>
            {
                notifications.Enqueue("after");
                after.TrySetResult(true);
                return Task.CompletedTask;
            }, NotifyType.After);
            // Keyed by type alone, this handler answers the StringValue request that is published
            // with no content.
            await handler.RegisterRequestHandlerAsync<StringValue>(plugin, messageId => Task.FromResult(new StringValue { Value = "no content" }));

            Assert.Equal("HELLO", await Within(publisher.PublishRequestAsync<string, string>("Echo", "hello")));
            await Within(after.Task);
            // Asserted order: the Before handler, then the plain event observer, then the After
            // notification.
            Assert.Equal(new[] { "before", "observed", "after" }, notifications);
            Assert.Equal("no content", (await Within(publisher.PublishRequestAsync<StringValue>())).Value);
        }

        [Fact]
        public async Task RequestThatNobodyHandlesEndsWithItsStatus()
        {
            await handler.RegisterRequestHandlerAsync(plugin, "Declined", message => Task.FromResult(new HubResponse { Id = message.Id, Status = MessageStatus.NotProcessed }));

            // Nobody subscribes to 'Unsubscribed', yet it ends Complete with null content.
            // 'Declined', whose only handler answers NotProcessed, ends NotFound.
            var unsubscribed = await Within(publisher.PublishRequestAsync(new HubMessage { Name = "Unsubscribed" }));
            var declined = await Within(publisher.PublishRequestAsync(new HubMessage { Name = "Declined" }));

            Assert.Equal(MessageStatus.Complete, unsubscribed.Status);
            Assert.Null(unsubscribed.Content);
            Assert.Equal(MessageStatus.NotFound, declined.Status);
        }

        [Fact]
        public async Task SubscriptionTypeTellsLocalRemoteBothAndNone()
        {
            HubEventHandler ignore = message => Task.CompletedTask;
            await publisher.RegisterEventHandlerAsync(plugin, "Mine", ignore);
            await handler.RegisterEventHandlerAsync(plugin, "Theirs", ignore);
            await publisher.RegisterEventHandlerAsync(plugin, "Shared", ignore);
            await handler.RegisterEventHandlerAsync(plugin, "Shared*", ignore);

            // LocalOnly means only the asking client subscribed, and RemoteOnly only another
            // client. For 'Shared', the handler's 'Shared*' counts as the remote subscription.
            Assert.Equal(SubscriptionType.LocalOnly, await publisher.GetMessageSubscriptionTypeAsync(new HubMessage { Name = "Mine" }));
            Assert.Equal(SubscriptionType.RemoteOnly, await publisher.GetMessageSubscriptionTypeAsync(new HubMessage { Name = "Theirs" }));
            Assert.Equal(SubscriptionType.LocalAndRemote, publisher.GetMessageSubscriptionType(new HubMessage { Name = "Shared" }));
            Assert.Equal(SubscriptionType.NotRegistered, await publisher.GetMessageSubscriptionTypeAsync(new HubMessage { Name = "Nobodys" }));
        }

        [Fact]
        public async Task CacheDataIsSharedBetweenClientsAndItsChangesAreSeen()
        {
            var changed = new TaskCompletionSource<(string Hash, string Value)>();
            var modes = new ConcurrentQueue<string>();
            var full = new TaskCompletionSource<bool>();
            // The cache is made persistent before any data is written to it.
            Assert.True(await handler.SetDataCacheSettingsAsync("Tunnel", new CacheSettings { Persistent = true }));
            await handler.RegisterDataChangedHandlerAsync<string>(plugin, (messageId, cache, data, hash, value) =>
            {
                changed.TrySetResult((hash, value));
                return Task.CompletedTask;
            }, "Tunnel", "Gateway");
            // Filtered to the value 'full' under key Mode, so the 'split' write never reaches this
            // handler and the queue ends with only 'full'.
            await handler.RegisterDataChangedHandlerAsync<string>(plugin, (messageId, cache, data, hash, value) =>
            {
                modes.Enqueue(value);
                full.TrySetResult(true);
                return Task.CompletedTask;
            }, "Tunnel", "Mode", "full");

            // SetDataAsync returns the same hash the change handler receives alongside the value.
            var hash = await Within(publisher.SetDataAsync("Tunnel", "Gateway", "127.0.0.1:8091"));
            await Within(publisher.SetDataAsync("Tunnel", "Mode", "split"));
            await Within(publisher.SetDataAsync("Tunnel", "Mode", "full"));

            Assert.Equal((hash, "127.0.0.1:8091"), await Within(changed.Task));
            await Within(full.Task);
            Assert.Equal(new[] { "full" }, modes);
            Assert.Equal("127.0.0.1:8091", await Within(handler.GetDataAsync<string>("Tunnel", "Gateway")));
            Assert.True(await handler.DataExistsAsync("Tunnel", "Gateway"));
            // A delete by one client is seen by the other: the key no longer exists and reading it
            // gives null.
            Assert.True(await handler.DeleteDataAsync("Tunnel", "Gateway"));
            Assert.False(await publisher.DataExistsAsync("Tunnel", "Gateway"));
            Assert.Null(await publisher.GetDataAsync<string>("Tunnel", "Gateway"));
        }

        internal class StringValueHandler : EvviNo.Hub.Sdk.ClientPlatform.Client.EventHandler<StringValue>
        {
            public TaskCompletionSource<string> Received { get; } = new TaskCompletionSource<string>();

            public override Task Handler(string messageId, StringValue message)
            {
                // TrySetResult lets a second delivery pass without throwing.
                Received.TrySetResult(message.Value);
                return Task.CompletedTask;
            }
        }
    }
}
