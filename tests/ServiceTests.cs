using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using System.Threading;
using Enrollment.Entity;
using IPCInterface;
using Microsoft.Win32;
using Newtonsoft.Json;
using StandIns;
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
        public const string Url = "ipc://TunnelClientPort/TunnelClientServiceControl";
        public const string DeviceUdid = "DEVICE-1";
        private static readonly string UiPath = Path.Combine(StorageTests.RunFolder, Constants.TUNNELUI_PATH.Replace('\\', '/'));
        private readonly Process start;
        private readonly StringBuilder output = new StringBuilder();

        public ServiceFixture()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Constants.PARENT_REGISTRY_LOCATION, false);
            foreach (var file in Directory.GetFiles(StorageTests.RunFolder).Where(f => Path.GetFileName(f).StartsWith(Constants.TUNNELEXE_DIR)))
            {
                File.Delete(file);
            }
            Util.UpdateRegistryKeyStringValue(Constants.DeviceUdidRegistryKeyPath, Constants.UdidKeyName, DeviceUdid);
            Directory.CreateDirectory(Path.GetDirectoryName(UiPath));
            File.Delete(UiPath + ".arguments");
            File.WriteAllText(UiPath, "#!/bin/sh\necho \"$@\" > \"$0.arguments\"\n");
            Process.Start("chmod", "+x \"" + UiPath + "\"").WaitForExit();
            Settings = DeviceManagementServer.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standins.json"));

            start = new Process { StartInfo = new ProcessStartInfo("bash", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../start.sh"))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            } };
            start.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            start.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            start.Start();
            start.BeginOutputReadLine();
            start.BeginErrorReadLine();

            if (ChannelServices.RegisteredChannels.Length == 0)
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            }
            Service = (IIPCController)Activator.GetObject(typeof(IIPCController), Url);
            try
            {
                WaitFor(() => { try { return Service.GetConfigMode() != null; } catch (Exception) { return false; } });
                WaitFor(() => File.Exists(UiPath + ".arguments"));
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
            Key = File.ReadAllText(UiPath + ".arguments").Trim();
        }

        public IIPCController Service { get; }

        /// <summary>
        /// The key the UI got on its command line.
        /// </summary>
        public string Key { get; }

        public DeviceManagementServer.Settings Settings { get; }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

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
            if (!start.HasExited)
            {
                Process.Start("kill", "-TERM " + start.Id).WaitForExit();
                start.WaitForExit(60000);
            }
            return start.HasExited ? start.ExitCode : -1;
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(Path.Combine(StorageTests.RunFolder, "C:"), true);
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
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }

    [TestCaseOrderer("TunnelClient.Tests.ByMethodName", "TunnelClient.Tests")]
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;
        private readonly IIPCController service;

        public ServiceTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
            service = fixture.Service;
        }

        private string ServerUrl => "http://127.0.0.1:" + fixture.Settings.Port;

        [Fact]
        public void A_BeforeEnrollmentNothingIsConfiguredAndTheUiExits()
        {
            Assert.False(service.GetEnrollmentStatus());
            Assert.Equal(TUNNEL_CONFIG_STATE.VPN_CONFIG_NOT_INITIALIZED, service.GetConfigState());
            Assert.Equal(VPN_STATE.VPN_DISCONNECTED, service.GetConnectionState());
            Assert.Equal(VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISCONNECT_REASON_UNKNOWN, service.GetDisconnectReason());
            Assert.Equal(TUNNEL_STATE.ENABLED, service.GetTunnelState());
            Assert.Equal(DateTime.MinValue, service.GetLastSyncTime());
            Assert.Equal(DateTime.MinValue, service.GetConnectedSinceUtc());
            Assert.Empty(service.GetRecentActivity().RecentActivityList);
            Assert.Equal(PROFILE_CONF_STATUS.DTR_ABSENT | PROFILE_CONF_STATUS.TC_ABSENT | PROFILE_CONF_STATUS.SERVER_CERT_ABSENT | PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT,
                service.ValidateDeviceConfigurationStatus());
            Assert.True(service.ExitUI());
            Assert.Equal(ServiceFixture.DeviceUdid, service.GetDeviceUdid());
            Assert.NotEmpty(fixture.Key);
        }

        [Fact]
        public void B_EnrollmentSettingsAreSavedWithTheKeyAndTheStatusStartsTheFetch()
        {
            var settings = JsonConvert.SerializeObject(new SimpleEnrollmentEntityResponse
            {
                AWHMACKey = fixture.Settings.Devices[ServiceFixture.DeviceUdid].HmacKey, Username = "alice", UserId = "1", StatusCode = "0"
            });
            Assert.False(service.SaveEnrollmentSettings(ServerUrl, "CORP", "alice@corp.test", ServiceFixture.DeviceUdid, ProtectionHelper.EncryptString("not the key", settings)));
            Assert.Null(service.GetEnrolledDeviceDetails());

            Assert.True(service.SaveEnrollmentSettings(ServerUrl, "CORP", "alice@corp.test", ServiceFixture.DeviceUdid, ProtectionHelper.EncryptString(fixture.Key, settings)));
            var details = service.GetEnrolledDeviceDetails();
            Assert.Equal(new[] { ServerUrl, "CORP", "alice" }, new[] { details.EnrollmentServer, details.GroupID, details.UserName });

            Assert.True(service.SetEnrollmentStatus(1));
            Assert.True(service.GetEnrollmentStatus());
            ServiceFixture.WaitFor(() => service.GetConfigState() == TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL);
            ServiceFixture.WaitFor(() => service.GetConnectionState() == VPN_STATE.VPN_CONNECTED);
        }

        [Fact]
        public void C_AfterTheFetchTheStatusRulesProfilesAndFlagsAreServed()
        {
            Assert.True(service.GetLastSyncTime() > DateTime.Now.AddMinutes(-5));
            Assert.True(service.GetConnectedSinceUtc() > DateTime.UtcNow.AddMinutes(-5));
            Assert.NotNull(service.GetRecentActivity().RecentActivityList);
            Assert.Equal("Corp", service.GetConnectionName());
            Assert.Equal("127.0.0.1", service.GetTunnelServerUrl());
            Assert.Equal(ServerUrl, service.GetManagementServerUrl());

            var rules = service.GetDeviceTrafficRules();
            Assert.Equal(nameof(TUNNEL_MODE.PERAPP_TUNNEL), rules.TunnelMode);
            Assert.Equal("*.corp.test", rules.TrafficRuleList.Single().Destination);
            Assert.Equal("curl", rules.TrafficRuleList.Single().Applications.ApplicationList.Single().FriendlyName);
            // The stand-in server sends no gateway certificate and issues no client certificate.
            Assert.Equal(PROFILE_CONF_STATUS.SERVER_CERT_ABSENT | PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT, service.ValidateDeviceConfigurationStatus());

            var profiles = service.GetProfileFriendlyNames();
            Assert.Equal(new[] { "Corp" }, profiles.Item1);
            Assert.Equal("Corp", profiles.Item2);
            Assert.True(service.SetActiveProfile("Corp"));
            Assert.False(service.SetActiveProfile("Unknown"));
            Assert.Equal("Corp", service.GetProfileFriendlyNames().Item2);

            Assert.False(service.ExitUI());
            Assert.True(service.GetKernelTracingConfig());
            Assert.True(service.GetToggleTunnelConfig());
            Assert.False(service.GetHideAccessPaneConfig());
            Assert.True(service.GetDesktopNotificationFlag());
            Assert.False(service.IsCaptivePortalDetectionEnabled());
            Assert.Equal(Constants.Mdm, service.GetConfigMode());
        }

        [Fact]
        public void D_ToggleSwitchesTheTunnelOffAndOn()
        {
            Assert.Equal(TUNNEL_STATE.ENABLED_TO_DISABLED, service.ToggleTunnel(0));
            ServiceFixture.WaitFor(() => service.GetDisconnectReason() == VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISABLED);
            Assert.Equal(VPN_STATE.VPN_DISCONNECTED, service.GetConnectionState());
            Assert.Equal(TUNNEL_STATE.DISABLED, service.GetTunnelState());

            Assert.Equal(TUNNEL_STATE.DISABLED_TO_ENABLED, service.ToggleTunnel(1));
            ServiceFixture.WaitFor(() => service.GetConnectionState() == VPN_STATE.VPN_CONNECTED);
            Assert.Equal(TUNNEL_STATE.ENABLED, service.GetTunnelState());
        }

        [Fact]
        public void E_UnenrollCallsTheServerEmptiesTheStoresAndStopsTheTunnel()
        {
            Assert.True(service.UnenrollDevice(1));

            Assert.Null(service.GetEnrolledDeviceDetails());
            Assert.Equal(DateTime.MinValue, service.GetLastSyncTime());
            Assert.Equal(VPN_STATE.VPN_DISCONNECTED, service.GetConnectionState());
            // Nothing is left to unenroll with.
            Assert.False(service.UnenrollDevice(1));
        }

        [Fact]
        public void F_WithoutStoredHmacTheTokenComesFromTheHub()
        {
            Assert.True(service.ProcessHmacTokenRequest(out var status));
            Assert.Equal("TokenFound", status);
        }

        [Fact]
        public void LogLevelIsSetAndReadBack()
        {
            var level = service.GetLogLevel();
            try
            {
                Assert.True(service.SetTunnelLogLevel(LOG_LEVEL.LOG_LVL_DEBUG));
                ServiceFixture.WaitFor(() => service.GetLogLevel() == LOG_LEVEL.LOG_LVL_DEBUG);
            }
            finally
            {
                service.SetTunnelLogLevel(level);
            }
        }

        [Fact]
        public void KernelTraceStartsAndStops()
        {
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STRATED, service.StartStopKernelTracing(1));
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STRATED, service.GetKernelTraceSessionState());
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STOPPED, service.StartStopKernelTracing(0));
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STOPPED, service.GetKernelTraceSessionState());
        }

        [Fact]
        public void DiagnosticsAreExportedIntoAFolderAndZipped()
        {
            var folder = Path.Combine(StorageTests.RunFolder, "diagnostics");
            var export = Path.Combine(folder, "tunnel_temp");
            var zip = Path.Combine(folder, "logs.zip");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(export);

            Assert.True(service.ExportRegistries(export));
            Assert.True(service.ExportNetworkInformation(export));
            Assert.True(service.ZipIt(export, zip));

            var registry = File.ReadAllText(Path.Combine(export, "TunnelReg.txt"));
            Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\EvviNo Tunnel\\Tunnel]", registry, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("\"DiscoveryServiceUrl\"=\"" + ServerUrl + "\"", registry);
            Assert.Contains("inet ", File.ReadAllText(Path.Combine(export, "IpconfigAllInfo.txt")));
            Assert.NotEmpty(File.ReadAllText(Path.Combine(export, "RoutePrintInfo.txt")));
            Assert.Equal(File.ReadAllText("/etc/resolv.conf"), File.ReadAllText(Path.Combine(export, "DnsClientServerAddressInfo.txt")));
            using (var archive = ZipFile.OpenRead(zip))
            {
                Assert.Equal(new[] { "DnsClientServerAddressInfo.txt", "IpconfigAllInfo.txt", "RoutePrintInfo.txt", "TunnelReg.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
            Assert.False(service.ExportRegistries("diagnostics"));
        }

        [Fact]
        public void Z_StoppingTheStartCommandStopsTheServiceThroughOnStop()
        {
            Assert.Equal(0, fixture.Stop());
            Assert.Contains("SetServiceStatus: STOPPED", fixture.Output);
            Assert.Throws<System.Runtime.Remoting.RemotingException>(() => service.GetConfigMode());
        }
    }
}
