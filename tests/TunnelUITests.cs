using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Enrollment.Entity;
using Newtonsoft.Json.Linq;
using StandIns;
using TunnelUI.IPC;
using TunnelUI.Model;
using TunnelUI.ViewModel;
using VPNCommon;
using Xunit;

namespace TunnelClient.Tests
{
    /// <summary>
    /// The UI's classes that load under Mono. The wizard's view models take their WPF page in the
    /// constructor, which Mono cannot load; the tests make them without it (the constructors keep
    /// only the IPC client). The device-management server stand-in runs on a free loopback port.
    /// </summary>
    public class TunnelUITests : IDisposable
    {
        private readonly DeviceManagementServer server;

        public TunnelUITests()
        {
            var settings = DeviceManagementServer.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standins.json"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            settings.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = new DeviceManagementServer(settings);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public async Task GroupIdentifierLeadsToTheCredentialStepAndAWrongOneIsRefused()
        {
            var viewModel = (ValidateGroupIdentifierViewModel)FormatterServices.GetUninitializedObject(typeof(ValidateGroupIdentifierViewModel));
            viewModel.ServerUrl = server.Url;
            viewModel.GroupId = "CORP";
            var valid = await viewModel.ProcessRequest();
            viewModel.GroupId = "WRONG";
            var wrong = await viewModel.ProcessRequest();

            Assert.True(valid.Success);
            Assert.Equal((int)EnrollmentRequestType.Credential, JObject.Parse(valid.Response)["NextStep"].Value<int>("Type"));
            Assert.False(wrong.Success);
            Assert.Equal("The group identifier is not valid.", wrong.Response);
        }

        [Fact]
        public void OverTheGrpcTransportTheStatusReadsTheServiceAsNotRunning()
        {
            var model = new BradaDorModel(new TunnelGrpcClient("key").GetIPCController(), null);

            model.GetConnectionStatus();

            Assert.Equal(VPN_STATE.VPN_DISCONNECTED, model.TunnelConnectionStatus);
            Assert.Equal(VPN_DISCONNECTED_REASON.VPN_TUNNEL_SYSTEM_SERVICE_NOT_RUNNING, model.TunnelDisconnectReason);
        }
    }
}
