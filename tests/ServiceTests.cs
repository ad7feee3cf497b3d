/*
 * End-to-end tests that start the service through a shell script and call it over a .NET Remoting
 * IPC channel, as the UI does. xUnit builds ServiceFixture once for ServiceTests. The fixture
 * clears registry and stored state, puts a recorder script at the UI's path and launches the start
 * script. It then waits until the service answers and has launched the recorder, whose captured
 * arguments become the key. All tests share this one running service, and ByMethodName runs them
 * in name order because each test relies on the state the earlier ones left.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AgentEnrollment.Processor;
using AgentEnrollment.WebApi;
using Enrollment.Entity;
using IPCInterface;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIns;
using TunnelUI.IPC;
using TunnelUI.Model;
using TunnelUI.ViewModel;
using VPNCommon;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace TunnelClient.Tests
{
    /// <summary>
    /// The service as the README starts it (./start.sh: the stand-ins and BradaDor.exe under
    /// mono-service in bin/run), called as the UI calls it: a Remoting client of IIPCController on
    /// the service's URL. The run's product settings and stores are removed first; the device's
    /// MDM id is set, and a recorder stands at the UI's installed path, where the service starts
    /// the UI with its key.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Remoting URL of the service's IIPCController; the readiness probe in the constructor
        /// connects here without the UI key.
        /// </summary>
        public const string Url = "ipc://TunnelClientPort/TunnelClientServiceControl";
        /// <summary>
        /// Written as the device id before the service starts; test A expects GetDeviceUdid to
        /// return it, and test B also writes it under the V2 key.
        /// </summary>
        public const string DeviceUdid = "DEVICE-1";
        /// <summary>
        /// Backslashes become slashes, so the Windows-style constant resolves to nested folders
        /// under the run folder.
        /// </summary>
        private static readonly string UiPath = Path.Combine(StorageTests.RunFolder, Constants.TUNNELUI_PATH.Replace('\\', '/'));
        private readonly Process start;
        /// <summary>
        /// Collects both stdout and stderr of the script; the handlers run on other threads, so
        /// every access locks it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();

        public ServiceFixture()
        {
            // Removing the product's registry tree makes the service start unenrolled, as test A
            // expects; false means a missing tree raises no error.
            Registry.LocalMachine.DeleteSubKeyTree(Constants.PARENT_REGISTRY_LOCATION, false);
            // Files in the run folder whose names start with TUNNELEXE_DIR are deleted, so no
            // stored state survives from an earlier run.
            foreach (var file in Directory.GetFiles(StorageTests.RunFolder).Where(f => Path.GetFileName(f).StartsWith(Constants.TUNNELEXE_DIR)))
            {
                File.Delete(file);
            }
            Util.UpdateRegistryKeyStringValue(Constants.DeviceUdidRegistryKeyPath, Constants.UdidKeyName, DeviceUdid);
            Directory.CreateDirectory(Path.GetDirectoryName(UiPath));
            // The old arguments file is deleted first, so the wait below succeeds only after this
            // run's service has launched the recorder.
            File.Delete(UiPath + ".arguments");
            // The recorder writes all of its arguments to its own path plus ".arguments", so
            // launching the UI leaves the key on disk.
            File.WriteAllText(UiPath, "#!/bin/sh\necho \"$@\" > \"$0.arguments\"\n");
            // The fixture waits for chmod, so the recorder is executable before the service can
            // launch it.
            Process.Start("chmod", "+x \"" + UiPath + "\"").WaitForExit();
            // Loaded from standins.json next to the test binaries; the tests use its Port and the
            // per-device HmacKey.
            Settings = DeviceManagementServer.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standins.json"));

            // The script sits two folders above the binaries' directory and runs under bash
            // without shell execute, so its output can be redirected.
            start = new Process { StartInfo = new ProcessStartInfo("bash", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../start.sh"))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            } };
            // e.Data is null when a stream closes, and AppendLine then adds an empty line.
            start.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            start.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            start.Start();
            // Asynchronous reads start after Start and keep draining both pipes, so the child
            // never blocks on a full one.
            start.BeginOutputReadLine();
            start.BeginErrorReadLine();

            // Registering a second channel with the same name throws, so the client channel is
            // added only when this process has no channel yet.
            if (ChannelServices.RegisteredChannels.Length == 0)
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            }
            // GetObject only builds a proxy and contacts nothing, which is why readiness is polled
            // below.
            Service = (IIPCController)Activator.GetObject(typeof(IIPCController), Url);
            try
            {
                // Until the service listens, each call throws and counts as not ready; a non-null
                // config mode means it is up. The next wait shows that it has launched the UI.
                WaitFor(() => { try { return Service.GetConfigMode() != null; } catch (Exception) { return false; } });
                WaitFor(() => File.Exists(UiPath + ".arguments"));
            }
            catch (Exception)
            {
                // If either wait fails, the running script is stopped and the state removed before
                // rethrowing, because a fixture whose constructor threw is never disposed.
                Dispose();
                throw;
            }
            // Trim drops the newline that echo appends; what remains is the whole argument line
            // the service passed.
            Key = File.ReadAllText(UiPath + ".arguments").Trim();
        }

        /// <summary>
        /// Plain proxy without the UI key; the fixture itself uses it only for the readiness probe.
        /// </summary>
        public IIPCController Service { get; }

        /// <summary>
        /// The key the UI got on its command line.
        /// </summary>
        public string Key { get; }

        public DeviceManagementServer.Settings Settings { get; }

        public string Output
        {
            // Copies the buffer under the same lock that the output handlers use.
            get { lock (output) return output.ToString(); }
        }

        /// <summary>
        /// Polls every 100 ms for up to 60 seconds, then asserts the condition once more. A
        /// condition that never holds therefore fails as an assertion instead of hanging. The
        /// condition can run many times.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Stops the start command as Ctrl-C or a service manager does; its exit code.
        /// </summary>
        public int Stop()
        {
            // Sends SIGTERM to the script's process and waits up to 60 s; if it is still running
            // after that, -1 is returned.
            if (!start.HasExited)
            {
                Process.Start("kill", "-TERM " + start.Id).WaitForExit();
                start.WaitForExit(60000);
            }
            return start.HasExited ? start.ExitCode : -1;
        }

        public void Dispose()
        {
            // After test Z has already stopped the script, this call only reads the exit code.
            Stop();
            // Recursively deletes the "C:" folder under the run folder; Directory.Delete throws if
            // that folder is missing.
            Directory.Delete(Path.Combine(StorageTests.RunFolder, "C:"), true);
            // Only the device id key is removed here; the product tree is cleared when the next
            // fixture starts.
            Registry.LocalMachine.DeleteSubKeyTree(Constants.DeviceUdidRegistryKeyPath, false);
        }
    }

    /// <summary>
    /// Runs the tests of ServiceTests in the order of their names: they follow one device from
    /// before its enrollment to after its unenrollment.
    /// </summary>
    public class ByMethodName : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Ordinal order compares character codes, so the prefixes A to L come first, then the
            // gRPC test starting with O, then Z.
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// The service's jobs and the UI's that reach it, called as the UI calls them: through the
    /// UI's Remoting client with the key the service gave the UI (its transport when VpnMode is
    /// "filter"), its models and its wizard's view models. They follow one device from before its
    /// enrollment to after its unenrollment. The wizard's view models take their WPF page in the
    /// constructor, which Mono cannot load, so they are made without it.
    /// </summary>
    [TestCaseOrderer("TunnelClient.Tests.ByMethodName", "TunnelClient.Tests")]
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;
        private readonly IIPCController tunnelIpcClient;

        public ServiceTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
            // Each test instance gets its own client bound to the key the service gave the
            // recorder, and the tests call the service through it.
            tunnelIpcClient = new TunnelIpcClient(fixture.Key).GetIPCController();
        }

        /// <summary>
        /// Local server address built from the loaded port; it is expected back as the enrollment
        /// server and the management URL.
        /// </summary>
        private string ServerUrl => "http://127.0.0.1:" + fixture.Settings.Port;

        /// <summary>
        /// GetUninitializedObject creates an instance without running any constructor, so the page
        /// is never loaded. Fields stay at their defaults, and test B sets the ones it needs
        /// afterwards.
        /// </summary>
        private static T WithoutPage<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        [Fact]
        public void A_BeforeEnrollmentNothingIsConfiguredAndTheUiExits()
        {
            Assert.False(tunnelIpcClient.GetEnrollmentStatus());
            Assert.Equal(TUNNEL_CONFIG_STATE.VPN_CONFIG_NOT_INITIALIZED, tunnelIpcClient.GetConfigState());
            Assert.Equal(VPN_STATE.VPN_DISCONNECTED, tunnelIpcClient.GetConnectionState());
            Assert.Equal(VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISCONNECT_REASON_UNKNOWN, tunnelIpcClient.GetDisconnectReason());
            Assert.Equal(TUNNEL_STATE.ENABLED, tunnelIpcClient.GetTunnelState());
            Assert.Equal(DateTime.MinValue, tunnelIpcClient.GetLastSyncTime());
            Assert.Equal(DateTime.MinValue, tunnelIpcClient.GetConnectedSinceUtc());
            Assert.Empty(tunnelIpcClient.GetRecentActivity().RecentActivityList);
            // All four ABSENT flags are expected together, because nothing has been fetched yet.
            Assert.Equal(PROFILE_CONF_STATUS.DTR_ABSENT | PROFILE_CONF_STATUS.TC_ABSENT | PROFILE_CONF_STATUS.SERVER_CERT_ABSENT | PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT,
                tunnelIpcClient.ValidateDeviceConfigurationStatus());
            Assert.True(tunnelIpcClient.ExitUI());
            Assert.Equal(ServiceFixture.DeviceUdid, tunnelIpcClient.GetDeviceUdid());
            Assert.NotEmpty(fixture.Key);
        }

        [Fact]
        public async Task B_WizardEnrollsFromTheEmailThroughGroupAndCredentialsAndTheServiceFetchesTheProfile()
        {
            Util.UpdateRegistryKeyStringValue(Constants.DeviceUdidRegistryKeyPathV2, Constants.UdidV2KeyName, ServiceFixture.DeviceUdid);
            // The e-mail step: EmailEnrollmentPageViewModel keeps its WPF page in a field, so Mono
            // can't load it; for "alice@corp.test" its ProcessRequest makes this call.
            var step = JObject.Parse((await EnrollmentProcessor.DiscoveryHostGroupAsync("corp.test")).Response);
            // Discovery for the domain must lead to the server-URL step, whose ServerUrl and
            // GroupId feed the group step.
            Assert.Equal((int)EnrollmentRequestType.ServerUrl, step["NextStep"].Value<int>("Type"));

            var group = WithoutPage<ValidateGroupIdentifierViewModel>();
            group.ServerUrl = step.Value<string>("ServerUrl");
            group.GroupId = step.Value<string>("GroupId");
            // ProcessRequest returns JSON in Response, and its next step must be Credential.
            step = JObject.Parse((await group.ProcessRequest()).Response);
            Assert.Equal((int)EnrollmentRequestType.Credential, step["NextStep"].Value<int>("Type"));

            var login = WithoutPage<LoginCredentialPageViewModel>();
            // The uninitialized object has no client, so the keyed client is set in its private
            // field by reflection; renaming that field breaks this test.
            typeof(LoginCredentialPageViewModel).GetField("tunnelIpcClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(login, tunnelIpcClient);
            login.Server = step.Value<string>("ServerUrl");
            login.GroupId = step.Value<string>("GroupId");
            login.UserName = "alice";
            login.Password = "wrong";
            // A wrong password is refused with error code 1 and the server's status string as the
            // response.
            WebHandlerResponse refused = await login.ProcessRequest();
            Assert.False(refused.Success);
            Assert.Equal(1, refused.ErrorCode);
            Assert.Equal("SERVER_STATUS_CODE_AUTH_1001", refused.Response);
            // Settings encrypted with another key than the service gave the UI are refused.
            var settings = JsonConvert.SerializeObject(new SimpleEnrollmentEntityResponse { AWHMACKey = fixture.Settings.Devices[ServiceFixture.DeviceUdid].HmacKey, Username = "alice" });
            Assert.False(new TunnelIpcClient("not the key").GetIPCController().SaveEnrollmentSettings(ServerUrl, "CORP", "alice@corp.test", ServiceFixture.DeviceUdid, settings));
            Assert.Null(tunnelIpcClient.GetEnrolledDeviceDetails());

            login.Password = "alice-password";
            Assert.True((await login.ProcessRequest()).Success);
            // With the right password, the details read back through the service carry the local
            // server, group CORP and user alice.
            var details = tunnelIpcClient.GetEnrolledDeviceDetails();
            Assert.Equal(new[] { ServerUrl, "CORP", "alice" }, new[] { details.EnrollmentServer, details.GroupID, details.UserName });

            // The wizard's end: the enrollment status, then the profile download it waits for.
            var wizard = new EnrollmentWindowsModel(tunnelIpcClient, null);
            Assert.True(wizard.SetEnrollmentStatus(true));
            Assert.True(wizard.GetEnrollmentStatus());
            // After the status is set, the service downloads the profile; the test waits for all
            // config steps to succeed, then for the tunnel to connect.
            ServiceFixture.WaitFor(() => Util.GetConfigState(wizard.GetDownloadStatus()) == TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL);
            ServiceFixture.WaitFor(() => tunnelIpcClient.GetConnectionState() == VPN_STATE.VPN_CONNECTED);
        }

        [Fact]
        public void C_TrayWindowReadsTheStatusThroughItsModel()
        {
            // The Get methods fill model properties instead of returning values, and the asserts
            // read those properties.
            var model = new BradaDorModel(tunnelIpcClient, null);
            // The status reads of one poll of the tray window (BradaDorViewModel.UpdateTunnelUI).
            model.GetConnectionStatus();
            model.GetTunnelState();

            Assert.Equal(VPN_STATE.VPN_CONNECTED, model.TunnelConnectionStatus);
            Assert.Equal(TUNNEL_STATE.ENABLED, model.TunnelState);
            Assert.Equal("Corp", model.GetConnectionName());
            // The sync time from test B's fetch is checked in local time, and connected-since in
            // UTC, each within five minutes.
            Assert.True(model.GetLastSyncTime() > DateTime.Now.AddMinutes(-5));
            Assert.True(tunnelIpcClient.GetConnectedSinceUtc() > DateTime.UtcNow.AddMinutes(-5));
            // The tunnel server is compared as a bare host, while the management URL carries
            // scheme and port.
            Assert.Equal("127.0.0.1", tunnelIpcClient.GetTunnelServerUrl());
            Assert.Equal(ServerUrl, tunnelIpcClient.GetManagementServerUrl());
        }

        [Fact]
        public void D_ExitUiAndTheFeatureFlagsFollowTheProfile()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);
            // Each Get fills the matching property checked below; the expected values follow the
            // profile fetched in test B.
            model.GetKernelTracingConfig();
            model.GetToggleTunnelConfig();
            model.GetHideAccessPaneConfig();

            Assert.True(model.KernelTracerEnableMenu);
            Assert.True(model.TunnelToggleMenu);
            Assert.False(model.HideAccessPane);
            // Enrolled now, so the UI is not told to exit, unlike in tests A and K.
            Assert.False(model.GetExitStatus());
            Assert.True(tunnelIpcClient.GetDesktopNotificationFlag());
            Assert.False(tunnelIpcClient.IsCaptivePortalDetectionEnabled());
            Assert.Equal(Constants.Mdm, tunnelIpcClient.GetConfigMode());
        }

        [Fact]
        public void E_TrafficRulesConfigurationStatusAndProfilesAfterTheFetch()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);
            model.GetTrafficRules();
            model.GetConfigurationStatus();

            // TunnelMode holds a string, so it is compared with the enum's name.
            Assert.Equal(nameof(TUNNEL_MODE.PERAPP_TUNNEL), model.TunnelTrafficRules.TunnelMode);
            Assert.Equal("*.corp.test", model.TunnelTrafficRules.TrafficRuleList.Single().Destination);
            Assert.Equal("curl", model.TunnelTrafficRules.TrafficRuleList.Single().Applications.ApplicationList.Single().FriendlyName);
            // The stand-in server sends no gateway certificate and issues no client certificate.
            Assert.Equal(PROFILE_CONF_STATUS.SERVER_CERT_ABSENT | PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT, model.TunnelConfigurationStatus);

            var profiles = tunnelIpcClient.GetProfileFriendlyNames();
            Assert.Equal(new[] { "Corp" }, profiles.Item1);
            Assert.Equal("Corp", profiles.Item2);
            // Setting an existing profile succeeds; setting an unknown one fails and leaves Corp
            // active.
            Assert.True(tunnelIpcClient.SetActiveProfile("Corp"));
            Assert.False(tunnelIpcClient.SetActiveProfile("Unknown"));
            Assert.Equal("Corp", tunnelIpcClient.GetProfileFriendlyNames().Item2);
        }

        [Fact]
        public void F_DebugLoggingFromTheTrayMenuSetsTheServicesLogLevel()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);
            // The current level is saved and restored in finally, so later tests keep the original
            // level even if the wait fails.
            var level = tunnelIpcClient.GetLogLevel();
            try
            {
                Assert.True(model.SetLogLevel(Util.GetLogLevel("Debug")));
                // The new level is polled for until it reads back as debug.
                ServiceFixture.WaitFor(() =>
                {
                    model.GetLogLevel();
                    return model.TunnelLogLvl == LOG_LEVEL.LOG_LVL_DEBUG;
                });
            }
            finally
            {
                model.SetLogLevel(level);
            }
        }

        [Fact]
        public void G_KernelTraceFromTheTrayMenuStartsAndStops()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);

            // StartKernelTrace answers the new state, which GetKernelTraceStatus then confirms
            // through KernelTracerStarted; false stops the trace.
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STRATED, model.StartKernelTrace(true));
            model.GetKernelTraceStatus();
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STRATED, model.KernelTracerStarted);
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STOPPED, model.StartKernelTrace(false));
            model.GetKernelTraceStatus();
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STOPPED, model.KernelTracerStarted);
        }

        [Fact]
        public void H_TunnelToggleFromTheTrayMenuSwitchesItOffAndOn()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);

            // ToggleTunnel answers the transitional state; the disconnect with VPN_TUNNEL_DISABLED
            // is polled for, then DISABLED is read.
            Assert.Equal(TUNNEL_STATE.ENABLED_TO_DISABLED, model.ToggleTunnel(false));
            ServiceFixture.WaitFor(() =>
            {
                model.GetConnectionStatus();
                return model.TunnelDisconnectReason == VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISABLED;
            });
            Assert.Equal(VPN_STATE.VPN_DISCONNECTED, model.TunnelConnectionStatus);
            model.GetTunnelState();
            Assert.Equal(TUNNEL_STATE.DISABLED, model.TunnelState);

            Assert.Equal(TUNNEL_STATE.DISABLED_TO_ENABLED, model.ToggleTunnel(true));
            // Waiting for the reconnect leaves the tunnel enabled and connected for the tests that
            // follow.
            ServiceFixture.WaitFor(() =>
            {
                model.GetConnectionStatus();
                return model.TunnelConnectionStatus == VPN_STATE.VPN_CONNECTED;
            });
            model.GetTunnelState();
            Assert.Equal(TUNNEL_STATE.ENABLED, model.TunnelState);
        }

        private static string Run(string command, string arguments)
        {
            // Stdout is redirected and read to its end, which returns once the process closes its
            // output.
            using (var process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                return process.StandardOutput.ReadToEnd();
            }
        }

        [Fact]
        public void I_DiagnosticsAreExportedIntoAFolderAndZipped()
        {
            var folder = Path.Combine(StorageTests.RunFolder, "diagnostics");
            var export = Path.Combine(folder, "tunnel_temp");
            var zip = Path.Combine(folder, "logs.zip");
            // The folder is recreated on each run, so files from an earlier run cannot satisfy the
            // checks.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(export);

            Assert.True(tunnelIpcClient.ExportRegistries(export));
            Assert.True(tunnelIpcClient.ExportNetworkInformation(export));
            Assert.True(tunnelIpcClient.ZipIt(export, zip));

            var registry = File.ReadAllText(Path.Combine(export, "TunnelReg.txt"));
            Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\EvviNo Tunnel\\Tunnel]", registry, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("\"DiscoveryServiceUrl\"=\"" + ServerUrl + "\"", registry);
            // Each exported network file must equal the output of the same command run now from
            // the test.
            Assert.Equal(Run("ipconfig", "/all"), File.ReadAllText(Path.Combine(export, "IpconfigAllInfo.txt")));
            Assert.Equal(Run("route", "print"), File.ReadAllText(Path.Combine(export, "RoutePrintInfo.txt")));
            var dns = File.ReadAllText(Path.Combine(export, "DnsClientServerAddressInfo.txt"));
            // For every nameserver line in resolv.conf, its address (the second
            // whitespace-separated field) must appear in the DNS export.
            Assert.All(File.ReadLines("/etc/resolv.conf").Where(l => l.StartsWith("nameserver")), l => Assert.Contains(l.Split()[1], dns));
            using (var archive = ZipFile.OpenRead(zip))
            {
                // Sorted by name, the archive must hold exactly these four entries and no others.
                Assert.Equal(new[] { "DnsClientServerAddressInfo.txt", "IpconfigAllInfo.txt", "RoutePrintInfo.txt", "TunnelReg.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
            // Unlike the absolute folder above, the relative name "diagnostics" is expected to
            // fail.
            Assert.False(tunnelIpcClient.ExportRegistries("diagnostics"));
        }

        [Fact]
        public async Task J_PolicySyncGetsTheHmacTokenThenTheProfile()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);
            // Stays null unless the callback runs, so the assert below also shows that the
            // callback was called.
            bool? found = null;
            var lastSync = model.GetLastSyncTime();
            // The sync time is stored to the second: this sync falls in a later one than the last.
            Thread.Sleep(1000);

            // The callback receives whether an HMAC token was found, along with a status message.
            Assert.True(model.ProcessHmacTokenRequest((hmacFound, statusMessage) => found = hmacFound));
            Assert.True(found);
            Assert.True(model.SetEnrollmentStatus(true));
            // Once the awaited download succeeds, the stored sync time must move past the value
            // read before the sleep.
            Assert.True(await model.GetDownloadStatusAsync());
            ServiceFixture.WaitFor(() => model.GetLastSyncTime() > lastSync);
        }

        [Fact]
        public void K_UnenrollCallsTheServerEmptiesTheStoresAndTheUiExits()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);

            // After unenrollment, the device is expected to look as in test A: no details, status
            // false, exit true, sync time MinValue, tunnel disconnected.
            Assert.True(model.UnenrollDevice(true));

            Assert.Null(model.GetEnrolledDeviceDetails());
            Assert.False(model.GetEnrollmentStatus());
            Assert.True(model.GetExitStatus());
            Assert.Equal(DateTime.MinValue, model.GetLastSyncTime());
            Assert.Equal(VPN_STATE.VPN_DISCONNECTED, tunnelIpcClient.GetConnectionState());
            // Nothing is left to unenroll with.
            Assert.False(model.UnenrollDevice(true));
        }

        [Fact]
        public void L_WithoutStoredHmacTheTokenComesFromTheHub()
        {
            // After test K has emptied the stores, the token still comes back as found, and no hub
            // client settings value is written.
            Assert.True(tunnelIpcClient.ProcessHmacTokenRequest(out var status));
            Assert.Equal("TokenFound", status);
            using (var key = Registry.LocalMachine.OpenSubKey(Constants.REGISTRY_LOCATION_HUB_COMMUNICATION))
            {
                Assert.Null(key.GetValue(Constants.HUB_CLIENT_SETTINGS));
            }
        }

        [Fact]
        public void OverTheGrpcTransportTheStatusReadsTheServiceAsNotRunning()
        {
            // Same key, but the gRPC transport; since that client reaches no service, the model
            // reports the service as not running.
            var model = new BradaDorModel(new TunnelGrpcClient(fixture.Key).GetIPCController(), null);

            model.GetConnectionStatus();
            model.GetConfigurationStatus();

            Assert.Equal(VPN_STATE.VPN_DISCONNECTED, model.TunnelConnectionStatus);
            Assert.Equal(VPN_DISCONNECTED_REASON.VPN_TUNNEL_SYSTEM_SERVICE_NOT_RUNNING, model.TunnelDisconnectReason);
            // Read from the registry instead, where the stand-in server's profile has no gateway certificate.
            Assert.True(model.TunnelConfigurationStatus.HasFlag(PROFILE_CONF_STATUS.SERVER_CERT_ABSENT));
        }

        [Fact]
        public void Z_StoppingTheStartCommandStopsTheServiceThroughOnStop()
        {
            // SIGTERM must end the script with exit code 0, and the output must show that the
            // service reported STOPPED.
            Assert.Equal(0, fixture.Stop());
            Assert.Contains("SetServiceStatus: STOPPED", fixture.Output);
            // Once the service has stopped, a call through the client must throw
            // TargetInvocationException wrapping a RemotingException.
            Assert.IsType<RemotingException>(Assert.Throws<TargetInvocationException>(() => tunnelIpcClient.GetConfigMode()).InnerException);
        }
    }
}
