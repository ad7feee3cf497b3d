/*
 * Drives a full ConfigurationManager and TunnelClient against a local device-management server and
 * tunnel gateway. The tests check that configuration fetches settle in a final state and that the
 * tunnel reports the right disconnect reason when the gateway goes down, the server refuses the
 * fetch or the tunnel is switched off. They also check that a SAML profile waits on the redirect
 * flag and connects once an assertion arrives, and that the sync timer fetches again. Start
 * enrolls the device in the SQLite store and calls Init, and WaitFor polls a condition for up to
 * 15 seconds. Dispose shuts down the manager and client, stops both servers, clears the listed
 * registry values and resets the shared Configuration instance.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Enrollment.Entity;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using StandIns;
using TunnelClient.Storage;
using TunnelClient.Storage.DBHelper;
using VPNCommon;
using Xunit;

namespace TunnelClient.Tests
{
    /// <summary>
    /// Runs the tunnel client as the service joins it: a ConfigurationManager over a TunnelClient,
    /// started with Init, in the run's folder, on new stores. Each test starts the
    /// device-management server and the gateway stand-ins on ports of its own, with device
    /// DEVICE-1 of their settings enrolled in the stores, and stops them after.
    /// </summary>
    public class TunnelClientTests : IDisposable
    {
        private const string DeviceUdid = "DEVICE-1";
        private readonly DeviceManagementServer.Settings settings;
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own client and
        /// manager.
        /// </summary>
        private readonly TunnelClient tunnelClient = new TunnelClient();
        private readonly ConfigurationManager manager;
        private DeviceManagementServer server;
        private TunnelGateway gateway;

        public TunnelClientTests()
        {
            Directory.SetCurrentDirectory(StorageTests.RunFolder);
            // The loaded settings hold the devices and the profile the server hands out, and tests
            // may change Profile before Start. Both ports are replaced with free ones so that
            // tests do not clash.
            settings = DeviceManagementServer.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standins.json"));
            settings.Port = EnrollmentTests.FreePort();
            settings.GatewayPort = EnrollmentTests.FreePort();
            // The stores are rebuilt and the tunnel state is switched on before the manager is
            // created.
            StorageTests.OpenNewStores();
            Util.UpdateTunnelStateRegistry(true);
            manager = new ConfigurationManager(tunnelClient);
        }

        public void Dispose()
        {
            // The manager stops first, then the client is signalled and stopped, and only after
            // that are the servers disposed. The null checks cover tests in which no gateway or
            // server was made.
            manager.Quit();
            tunnelClient.SignalShutDown(true);
            tunnelClient.StopClient(true, true);
            gateway?.Dispose();
            server?.Dispose();
            using (var key = Registry.LocalMachine.OpenSubKey(Constants.REGISTRY_LOCATION, true))
            {
                // With false, DeleteValue skips values that are absent.
                foreach (var name in new[] { Constants.ENROLLMENTSTATUS, Constants.PROFILESTATUS, Constants.REG_TUNNELSTATE, Constants.REG_LOGLEVEL, Constants.REG_TUNNELCONFIGSYNCURL,
                                             Constants.REG_TUNNELCONGIFURATION, Constants.REG_DEVICETRAFFICRULES, Constants.REG_CUSTOMCONGIFURATION })
                {
                    key.DeleteValue(name, false);
                }
            }
            // Resets the shared Configuration singleton so that values from this test do not carry
            // into the next one.
            Configuration.GetInstance().Reset();
        }

        /// <summary>
        /// Starts the stand-ins, enrolls the device with the HMAC key given, and starts the client.
        /// </summary>
        private void Start(bool withGateway, string hmacKey = null)
        {
            // The servers are created before enrollment because the enrollment stores the new
            // server's Url.
            server = new DeviceManagementServer(settings);
            gateway = withGateway ? new TunnelGateway(settings) : null;
            Assert.True(DatabaseHelper.Instance.SaveSimpleEnrollmentSettings(new SimpleEnrollmentEntityResponseExt
            {
                serverUrl = server.Url, groupId = "CORP", emailId = "alice@corp.test", deviceUdid = DeviceUdid,
                enrollmentEntity = new SimpleEnrollmentEntityResponse { AWHMACKey = hmacKey ?? settings.Devices[DeviceUdid].HmacKey, Username = "alice" }
            }));
            // The enrollment status is set before Init starts the manager.
            Util.SetEnrollmentStatus(true);
            manager.Init();
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 50 ms. After 15 seconds it checks once more, and Assert.True fails the
            // test if the condition still does not hold.
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(15))
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        private void WaitForDisconnect(VPN_DISCONNECTED_REASON reason)
        {
            // The state and the reason must both match at once, so a disconnect for another reason
            // keeps the wait going.
            WaitFor(() => tunnelClient.VpnState == VPN_STATE.VPN_DISCONNECTED && tunnelClient.VpnDisconnectedReason == reason);
        }

        [Fact]
        public void FetchAskedWhileAnotherHoldsTheLockEndsInAFinalState()
        {
            Start(true);
            WaitFor(() => manager.GetConfigState() == TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL);
            // Reads the private fetchLock by reflection so that the test can hold it.
            var fetchLock = typeof(ConfigurationManager).GetField("fetchLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);

            lock (fetchLock)
            {
                // While the test holds the lock, the requested fetch stays at
                // VPN_CONFIG_START_CONFIG_FETCH. Once the lock is released it must still reach
                // VPN_CONFIG_SUCCESS_ALL.
                manager.StartConfigFetch();
                Thread.Sleep(500);
                Assert.Equal(TUNNEL_CONFIG_STATE.VPN_CONFIG_START_CONFIG_FETCH, manager.GetConfigState());
            }
            WaitFor(() => manager.GetConfigState() == TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL);
        }

        [Fact]
        public void TunnelIsNotReachableWithTheGatewayDown()
        {
            Start(true);
            WaitFor(() => tunnelClient.VpnState == VPN_STATE.VPN_CONNECTED);

            gateway.Dispose();
            WaitForDisconnect(VPN_DISCONNECTED_REASON.VPN_SERVER_NOT_REACHABLE);
            // ConnectedSinceUtc goes back to DateTime.MinValue once the tunnel is down.
            Assert.Equal(DateTime.MinValue, tunnelClient.ConnectedSinceUtc);

            // A reconnect is accepted while the tunnel is enabled, but with the gateway still gone
            // it ends with the same reason.
            Assert.True(tunnelClient.DoReconnectTunnel());
            WaitForDisconnect(VPN_DISCONNECTED_REASON.VPN_SERVER_NOT_REACHABLE);

            // With the tunnel toggled off there is nothing to reconnect.
            Util.UpdateTunnelStateRegistry(false);
            WaitForDisconnect(VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISABLED);
            Assert.False(tunnelClient.DoReconnectTunnel());
        }

        [Fact]
        public void FetchRefusedByTheServerEndsInTheFailureState()
        {
            // The key given here replaces the device's HMAC key from the settings, and the server
            // refuses the fetch.
            Start(true, Convert.ToBase64String(new byte[32]));

            WaitFor(() => manager.GetConfigState() == TUNNEL_CONFIG_STATE.VPN_FETCH_DTR_CONFIG_FAILED);
            // Util.GetConfigState maps the specific VPN_FETCH_DTR_CONFIG_FAILED to the general
            // VPN_CONFIG_FAILED.
            Assert.Equal(TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED, Util.GetConfigState(manager.GetConfigState()));
            WaitForDisconnect(VPN_DISCONNECTED_REASON.VPN_CONFIG_FETCH_FAILED);
            // No tunnel configuration is written to the registry when the fetch fails.
            Assert.Null(Util.DeserializeXmlFromRegistry<TunnelConfiguration>(Constants.REGISTRY_LOCATION, Constants.REG_TUNNELCONGIFURATION, null, typeof(string[]), false, false));
        }

        [Fact]
        public void SamlProfileRaisesTheRedirectFlagAndConnectsWithTheAssertion()
        {
            // Switching the profile's authentication to SAML before Start makes the client stop at
            // VPN_CONNECTING and raise the redirect flag with this URL.
            settings.Profile["authentication"] = JObject.Parse("{ 'type': 'SAML', 'properties': [ { 'key': 'IdpUrl', 'value': 'http://127.0.0.1/idp/sso' } ] }");
            Start(true);
            var saml = tunnelClient.SamlAuthHandler;

            WaitFor(() => saml.GetSAMLRedirectURLFlag());
            Assert.Equal("http://127.0.0.1/idp/sso", saml.GetSAMLRedirectURL());
            Assert.Equal(VPN_STATE.VPN_CONNECTING, tunnelClient.VpnState);
            // A UI error sets the reason to VPN_SAML_AUTH_FAILED and clears the flag, and a
            // reconnect raises the flag again.
            saml.OnSamlUIError();
            Assert.Equal(VPN_DISCONNECTED_REASON.VPN_SAML_AUTH_FAILED, tunnelClient.VpnDisconnectedReason);
            Assert.False(saml.GetSAMLRedirectURLFlag());

            Assert.True(tunnelClient.DoReconnectTunnel());
            WaitFor(() => saml.GetSAMLRedirectURLFlag());
            saml.ResetSAMLRedirectURLandURLFlag();
            // As the service's SendMFADatatoServer does with what the UI encrypted with the key.
            var fromUi = ProtectionHelper.EncryptString(manager.GetKey(), "<saml:Assertion/>");
            // The assertion is encrypted and then decrypted with the manager's key, so the
            // callback receives the plain assertion, after which the client connects.
            AbstractFlow.Callback_SendMultiAuthDataToServer(ProtectionHelper.DecryptString(manager.GetKey(), fromUi), true);
            WaitFor(() => tunnelClient.VpnState == VPN_STATE.VPN_CONNECTED);
        }

        [Fact]
        public void SyncTimerFetchesTheProfileAgainAtTheStoredInterval()
        {
            // A small sync_interval makes the timer fire again within the 15-second wait.
            settings.Profile["configuration"]["sync_interval"] = 0.02;
            Start(true);
            WaitFor(() => DatabaseHelper.Instance.GetLastSyncTime(DeviceUdid) != DateTime.MinValue);
            var firstSync = DatabaseHelper.Instance.GetLastSyncTime(DeviceUdid);

            // A sync time later than the first shows that the timer fetched again, and the tunnel
            // stays connected throughout.
            WaitFor(() => DatabaseHelper.Instance.GetLastSyncTime(DeviceUdid) > firstSync);
            Assert.Equal(VPN_STATE.VPN_CONNECTED, tunnelClient.VpnState);
        }
    }
}
