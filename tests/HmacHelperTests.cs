/*
 * Checks HmacHelper's token request with no hub running, and a Hub client's recovery after the
 * HubHost restarts. The constructor sets the working directory to the shared run folder before
 * loading settings, and Dispose disposes the hub field, which the first test never sets. In the
 * restart test a second client publishes after the restart, so both the subscriber's event
 * registration and its HMAC request are checked against the new host.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using EvviNo.Hub.HubApi.Hmac;
using EvviNo.Hub.Sdk.ClientPlatform.Api;
using EvviNo.Hub.Sdk.ClientPlatform.Client;
using Microsoft.Win32;
using StandIns;
using VPNCommon;
using VPNCommon.Hmac;
using Xunit;

namespace TunnelClient.Tests
{
    /// <summary>
    /// The HMAC token through HmacHelper, as the service asks for it, from the Hub stand-in that each
    /// test starts on the pipe names HmacHelper uses; test.sh gives the run a TMPDIR of its own,
    /// where Mono keeps the pipes. The working directory is the run's folder, where HmacHelper's
    /// log goes.
    /// </summary>
    public class HmacHelperTests : IDisposable
    {
        private const string Bundle = "com.ws1.windows-tunnel";
        private readonly HubHost.Settings settings;
        /// <summary>
        /// Not readonly: the restart test replaces the host, and Dispose must reach the latest one.
        /// </summary>
        private HubHost hub;

        public HmacHelperTests()
        {
            Directory.SetCurrentDirectory(StorageTests.RunFolder);
            settings = HubHost.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standins.json"));
        }

        public void Dispose()
        {
            hub?.Dispose();
        }

        [Fact]
        public async Task WithoutTheHubTheTokenIsEmpty()
        {
            var watch = Stopwatch.StartNew();

            // With no hub, the request must return an empty string rather than throw, and must do
            // so within 30 seconds rather than keep waiting.
            Assert.Equal(string.Empty, await HmacHelper.ProcessHmacTokenRequest(Bundle));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
        }

        [Fact]
        public async Task ClientReconnectsAfterTheHubRestartsWithItsSubscriptions()
        {
            hub = new HubHost(settings);
            var subscriber = new HubCommunicationClient();
            var publisher = new HubCommunicationClient();
            // HmacHelper's settings give the subscriber the pipe names the host listens on.
            Assert.True(await subscriber.ConnectAsync(await HmacHelper.GetSettingsAsync()));
            var received = new TaskCompletionSource<string>();
            await subscriber.Client.RegisterEventHandlerAsync(new TestPlugin(), "Restarted", message =>
            {
                received.TrySetResult(message.Content.StringValue);
                return Task.CompletedTask;
            });
            var reconnected = new TaskCompletionSource<bool>();
            // Only a change to connected completes the task; the drop caused by the restart is
            // ignored.
            subscriber.ConnectionChanged += connected =>
            {
                if (connected)
                {
                    reconnected.TrySetResult(true);
                }
                return Task.CompletedTask;
            };

            // Disposes the host and recreates it on the same settings, which cuts the subscriber's
            // connection.
            hub.Dispose();
            hub = new HubHost(settings);

            Assert.Same(reconnected.Task, await Task.WhenAny(reconnected.Task, Task.Delay(20000)));
            Assert.True(await publisher.ConnectAsync(await HmacHelper.GetSettingsAsync()));
            Assert.True(await publisher.Client.PublishEventAsync("Restarted", "again"));
            // The event reaching the subscriber shows its registration was carried over to the new
            // host when it reconnected.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));
            Assert.Equal("again", received.Task.Result);
            var response = await subscriber.Client.PublishRequestAsync<HmacRequest, HmacResponse>(HubHost.HmacRequestName, new HmacRequest { RequestorAppId = Bundle });
            Assert.Equal(hub.TokenFor("TunnelClient", Bundle), response.Token);
            await subscriber.StopAsync();
            await publisher.StopAsync();
        }

        internal class TestPlugin : IClientPlugin
        {
            public string Name => "Tests";

            public Task OnStartup(IClient client)
            {
                return Task.CompletedTask;
            }
        }
    }
}
