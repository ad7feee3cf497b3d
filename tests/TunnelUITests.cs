using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AgentEnrollment.WebApi;
using Enrollment.Entity;
using IPCInterface;
using Newtonsoft.Json.Linq;
using TunnelUI.IPC;
using TunnelUI.Model;
using TunnelUI.ViewModel;
using VPNCommon;
using Xunit;

namespace TunnelClient.Tests
{
    /// <summary>
    /// The UI's classes that load under Mono, against the service that ./start.sh runs, over the
    /// UI's Remoting client with the key the service gave the UI (the UI's transport when VpnMode
    /// is "filter"). They follow one device from the wizard to its unenrollment. The wizard's view
    /// models take their WPF page in the constructor, which Mono cannot load, so they are made
    /// without it: their constructors keep only the IPC client.
    /// </summary>
    [TestCaseOrderer("TunnelClient.Tests.ByMethodName", "TunnelClient.Tests")]
    public class TunnelUITests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;
        private readonly IIPCController tunnelIpcClient;

        public TunnelUITests(ServiceFixture fixture)
        {
            this.fixture = fixture;
            tunnelIpcClient = new TunnelIpcClient(fixture.Key).GetIPCController();
        }

        private string ServerUrl => "http://127.0.0.1:" + fixture.Settings.Port;

        private static T WithoutPage<T>()
        {
            return (T)FormatterServices.GetUninitializedObject(typeof(T));
        }

        [Fact]
        public async Task A_WizardEnrollsWithGroupAndCredentialsAndSavesThroughTheKeyedClient()
        {
            Util.UpdateRegistryKeyStringValue(Constants.DeviceUdidRegistryKeyPathV2, Constants.UdidV2KeyName, ServiceFixture.DeviceUdid);
            var group = WithoutPage<ValidateGroupIdentifierViewModel>();
            group.ServerUrl = ServerUrl;
            group.GroupId = "CORP";
            var step = JObject.Parse((await group.ProcessRequest()).Response);
            Assert.Equal((int)EnrollmentRequestType.Credential, step["NextStep"].Value<int>("Type"));

            var login = WithoutPage<LoginCredentialPageViewModel>();
            typeof(LoginCredentialPageViewModel).GetField("tunnelIpcClient", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(login, tunnelIpcClient);
            login.Server = step.Value<string>("ServerUrl");
            login.GroupId = step.Value<string>("GroupId");
            login.UserName = "alice";
            login.Password = "wrong";
            WebHandlerResponse refused = await login.ProcessRequest();
            Assert.False(refused.Success);
            Assert.Equal("SERVER_STATUS_CODE_AUTH_1001", refused.Response);
            Assert.Null(tunnelIpcClient.GetEnrolledDeviceDetails());

            login.Password = "alice-password";
            Assert.True((await login.ProcessRequest()).Success);
            var details = tunnelIpcClient.GetEnrolledDeviceDetails();
            Assert.Equal(new[] { ServerUrl, "CORP", "alice" }, new[] { details.EnrollmentServer, details.GroupID, details.UserName });

            // The wizard's end: the enrollment status, then the profile download it waits for.
            var wizard = new EnrollmentWindowsModel(tunnelIpcClient, null);
            Assert.True(wizard.SetEnrollmentStatus(true));
            Assert.True(wizard.GetEnrollmentStatus());
            ServiceFixture.WaitFor(() => Util.GetConfigState(wizard.GetDownloadStatus()) == TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL);
        }

        [Fact]
        public void B_TrayWindowReadsTheStatusThroughItsModel()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);
            // The reads of one poll of the tray window (BradaDorViewModel.UpdateTunnelUI).
            ServiceFixture.WaitFor(() =>
            {
                model.GetConnectionStatus();
                model.GetConfigurationStatus();
                model.GetTrafficRules();
                model.GetKernelTracingConfig();
                model.GetTunnelState();
                model.GetToggleTunnelConfig();
                model.GetHideAccessPaneConfig();
                return model.TunnelConnectionStatus == VPN_STATE.VPN_CONNECTED && model.KernelTracerEnableMenu;
            });

            Assert.True(model.KernelTracerEnableMenu);
            Assert.True(model.TunnelToggleMenu);
            Assert.False(model.HideAccessPane);
            Assert.Equal(TUNNEL_STATE.ENABLED, model.TunnelState);
            Assert.Equal(PROFILE_CONF_STATUS.SERVER_CERT_ABSENT | PROFILE_CONF_STATUS.CLIENT_CERT_ABSENT, model.TunnelConfigurationStatus);
            Assert.Equal(nameof(TUNNEL_MODE.PERAPP_TUNNEL), model.TunnelTrafficRules.TunnelMode);
            Assert.Equal("Corp", model.GetConnectionName());
            Assert.False(model.GetExitStatus());
        }

        [Fact]
        public void C_TrayMenuSwitchesDebugLoggingKernelTraceAndTheTunnel()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);
            var level = tunnelIpcClient.GetLogLevel();
            Assert.True(model.SetLogLevel(Util.GetLogLevel("Debug")));
            ServiceFixture.WaitFor(() => tunnelIpcClient.GetLogLevel() == LOG_LEVEL.LOG_LVL_DEBUG);
            Assert.True(model.SetLogLevel(level));

            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STRATED, model.StartKernelTrace(true));
            model.GetKernelTraceStatus();
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STRATED, model.KernelTracerStarted);
            Assert.Equal(KERNEL_TRACE_STATE.KERNEL_TRACE_STOPPED, model.StartKernelTrace(false));

            Assert.Equal(TUNNEL_STATE.ENABLED_TO_DISABLED, model.ToggleTunnel(false));
            ServiceFixture.WaitFor(() =>
            {
                model.GetConnectionStatus();
                return model.TunnelDisconnectReason == VPN_DISCONNECTED_REASON.VPN_TUNNEL_DISABLED;
            });
            Assert.Equal(TUNNEL_STATE.DISABLED_TO_ENABLED, model.ToggleTunnel(true));
            ServiceFixture.WaitFor(() =>
            {
                model.GetConnectionStatus();
                return model.TunnelConnectionStatus == VPN_STATE.VPN_CONNECTED;
            });
        }

        [Fact]
        public async Task D_PolicySyncGetsTheHmacTokenThenTheProfile()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);
            bool? found = null;
            var lastSync = model.GetLastSyncTime();

            Assert.True(model.ProcessHmacTokenRequest((hmacFound, statusMessage) => found = hmacFound));
            Assert.True(found);
            Assert.True(model.SetEnrollmentStatus(true));
            Assert.True(await model.GetDownloadStatusAsync());
            ServiceFixture.WaitFor(() => model.GetLastSyncTime() > lastSync);
        }

        [Fact]
        public void E_UnenrollEndsTheEnrollmentAndTheServiceTellsTheUiToExit()
        {
            var model = new BradaDorModel(tunnelIpcClient, null);

            Assert.True(model.UnenrollDevice(true));

            Assert.Null(model.GetEnrolledDeviceDetails());
            Assert.False(model.GetEnrollmentStatus());
            Assert.True(model.GetExitStatus());
        }

        [Fact]
        public void OverTheGrpcTransportTheStatusReadsTheServiceAsNotRunning()
        {
            var model = new BradaDorModel(new TunnelGrpcClient(fixture.Key).GetIPCController(), null);

            model.GetConnectionStatus();

            Assert.Equal(VPN_STATE.VPN_DISCONNECTED, model.TunnelConnectionStatus);
            Assert.Equal(VPN_DISCONNECTED_REASON.VPN_TUNNEL_SYSTEM_SERVICE_NOT_RUNNING, model.TunnelDisconnectReason);
        }
    }
}
