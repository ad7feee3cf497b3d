/*
 * Runs the enrollment calls against a DeviceManagementServer on a loopback port: discovery by
 * email domain, server and group checks, one-time token and credential enrollment, SAML sign-in
 * ending in the wizard's callback, and unenrollment. The constructor writes the server's URL to
 * the registry discovery value before each test, and Dispose removes that value and the device
 * UDID key, so no test sees another's registry state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using AgentEnrollment.Processor;
using AgentEnrollment.WebApi;
using Enrollment.Entity;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIns;
using TunnelUI.ViewModel;
using VPNCommon;
using Xunit;

namespace TunnelClient.Tests
{
    /// <summary>
    /// Each test starts the device-management server stand-in on a free loopback port, points the
    /// discovery setting at it, and stops it after.
    /// </summary>
    public class EnrollmentTests : IDisposable
    {
        /// <summary>
        /// Passed to each enrollment call. The SAML test also writes it to the UDID registry value,
        /// because the view model it drives is given no UDID and must still report this one.
        /// </summary>
        private const string DeviceUid = "DEVICE-TEST";
        private readonly DeviceManagementServer server;

        public EnrollmentTests()
        {
            // The settings file sits beside the test assembly. Only the port is replaced, so the
            // server does not bind whatever port the file names.
            var settings = DeviceManagementServer.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standins.json"));
            settings.Port = FreePort();
            server = new DeviceManagementServer(settings);
            // The discovery test expects server.Url back, and that depends on this registry value
            // naming the server. xUnit builds a new instance for each test, so the value is
            // written again every time.
            Util.UpdateRegistryKeyStringValue(Constants.REGISTRY_LOCATION, Constants.REG_DISCOVERYSERVICEURL, server.Url);
        }

        public void Dispose()
        {
            server.Dispose();
            // Opened writable because DeleteValue needs it. OpenSubKey gives null when the
            // location is absent, and passing false lets DeleteValue skip a value that is not
            // there.
            using (var key = Registry.LocalMachine.OpenSubKey(Constants.REGISTRY_LOCATION, true))
            {
                key?.DeleteValue(Constants.REG_DISCOVERYSERVICEURL, false);
            }
            Registry.LocalMachine.DeleteSubKeyTree(Constants.DeviceUdidRegistryKeyPathV2, false);
        }

        internal static int FreePort()
        {
            // Port 0 lets the system pick an unused loopback port. The listener stops at once, so
            // the caller gets a port with nothing listening on it, which the ValidateServer test
            // relies on.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task DiscoveryByEmailDomainGivesTheServerAndGroup()
        {
            var found = await EnrollmentProcessor.DiscoveryHostGroupAsync("Corp.test");
            var unknown = await EnrollmentProcessor.DiscoveryHostGroupAsync("unknown.test");

            Assert.True(found.Success);
            var entity = JsonConvert.DeserializeObject<AutoDiscoveryResponseEntity>(found.Response);
            Assert.Equal((int)EnrollmentRequestType.ServerUrl, entity.NextStep.Type);
            Assert.Equal(server.Url, entity.ServerUrl);
            Assert.Equal("CORP", entity.GroupId);
            Assert.False(unknown.Success);
        }

        [Fact]
        public async Task ServerUrlIsCheckedAndAnUnreachableServerFails()
        {
            var reached = await EnrollmentProcessor.ValidateServer(server.Url);
            // A port just freed by FreePort has no listener, so the connection is refused and
            // ValidateServer must fail with an empty response rather than an error text.
            var unreachable = await EnrollmentProcessor.ValidateServer("http://127.0.0.1:" + FreePort());

            Assert.True(reached.Success);
            var entity = JsonConvert.DeserializeObject<AutoDiscoveryResponseEntity>(reached.Response);
            Assert.Equal((int)EnrollmentRequestType.ServerUrl, entity.NextStep.Type);
            Assert.Equal(server.Url, entity.ServerUrl);
            Assert.False(unreachable.Success);
            Assert.Equal(string.Empty, unreachable.Response);
        }

        [Fact]
        public async Task GroupIdentifierIsCheckedAndAWrongOneFails()
        {
            var valid = await EnrollmentProcessor.ValidateGroupIdentifier(server.Url, "CORP");
            var wrong = await EnrollmentProcessor.ValidateGroupIdentifier(server.Url, "WRONG");

            Assert.True(valid.Success);
            var step = JObject.Parse(valid.Response);
            // A plain group leads the wizard to the Credential step; the SAML group in a later
            // test leads to EmbeddedBrowser instead.
            Assert.Equal((int)EnrollmentRequestType.Credential, step["NextStep"].Value<int>("Type"));
            Assert.Equal("CORP", step.Value<string>("GroupId"));
            Assert.False(wrong.Success);
            Assert.Equal("The group identifier is not valid.", wrong.Response);
        }

        [Fact]
        public async Task OneTimeTokenEnrollsTheDeviceOnce()
        {
            // Signs in with credentials to get TokenUrl. The one-time token is its 'token' query
            // parameter.
            var login = await WebCallWrapper.WebCall.GetDataAsync(new WebCallRequest(new Uri(server.Url + "/enrollment/login?groupid=CORP")) { UserName = "alice", Password = "alice-password" });
            var tokenUrl = JObject.Parse(login.ResponseContent).Value<string>("TokenUrl");
            var token = HttpUtility.ParseQueryString(new Uri(tokenUrl).Query)["token"];

            // The same token is spent twice: the first call enrolls and returns a non-empty HMAC
            // key, and the second must fail because the token is used up.
            var enrolled = await EnrollmentProcessor.GetHMACFromToken(server.Url, DeviceUid, token);
            var again = await EnrollmentProcessor.GetHMACFromToken(server.Url, DeviceUid, token);

            Assert.True(enrolled.Success);
            Assert.Equal(DeviceUid, enrolled.deviceUdid);
            Assert.False(string.IsNullOrEmpty(JsonConvert.DeserializeObject<SimpleEnrollmentEntityResponse>(enrolled.Response).AWHMACKey));
            Assert.False(again.Success);
        }

        [Fact]
        public async Task SamlGroupSignsInAtItsIdentityProviderAndTheWizardsCallbackEnrollsTheDevice()
        {
            var group = JObject.Parse((await EnrollmentProcessor.ValidateGroupIdentifier(server.Url, "SAML")).Response);
            Assert.Equal((int)EnrollmentRequestType.EmbeddedBrowser, group["NextStep"].Value<int>("Type"));
            string callback;
            // Redirects are off so the 302 from the sign-in can be read. Its Location is the
            // callback URL with a custom scheme, which the wizard handles rather than HTTP.
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var signedIn = await browser.GetAsync(group.Value<string>("RedirectUrl") + "&username=bob&password=bob-password");
                Assert.Equal(HttpStatusCode.Redirect, signedIn.StatusCode);
                callback = signedIn.Headers.Location.AbsoluteUri;
            }
            Assert.StartsWith("awbfs://samlauthentication/?userid=bob&token=", callback);

            // What SamlAuthPage hands the wizard, read as GetMappedControl and InvokeCallBackAfterProcess read it.
            var request = JObject.Parse(JsonConvert.SerializeObject(new WebHandlerRequest<WebHandlerRequestType<EnrollmentRequestType>, string, string, string>(
                new WebHandlerRequestType<EnrollmentRequestType>(EnrollmentRequestType.EnrollSamlUser), callback, group.Value<string>("ServerUrl"), group.Value<string>("GroupId")), Formatting.Indented));
            // The request is built with EnrollSamlUser, yet when serialised it must name
            // HandleAuthAndEnrollAsync as its next step and carry the callback unchanged as
            // TokenUrl.
            Assert.Equal((int)EnrollmentRequestType.HandleAuthAndEnrollAsync, request["NextStep"].Value<int>("Type"));
            Assert.Equal(callback, request.Value<string>("TokenUrl"));

            // The EnrollmentProgress page's view model spends the token; with no service here its
            // save through IPC fails after the device is enrolled.
            Util.UpdateRegistryKeyStringValue(Constants.DeviceUdidRegistryKeyPathV2, Constants.UdidV2KeyName, DeviceUid);
            var enrolled = await new EnrollmentProgressViewModel(null, request.Value<string>("TokenUrl"), request.Value<string>("ServerUrl"), request.Value<string>("GroupId")).ProcessRequest();
            Assert.Equal("Failed to save Hmac token", enrolled.Response);
            Assert.Equal(DeviceUid, enrolled.deviceUdid);
            // The token is everything after 'token=', six characters on from where that text
            // starts; for '...&token=abc' it is 'abc'. A second spend failing shows the view model
            // really used the token.
            Assert.False((await EnrollmentProcessor.GetHMACFromToken(server.Url, DeviceUid, callback.Substring(callback.IndexOf("token=") + 6))).Success);
        }

        [Fact]
        public async Task UnenrollIsAcceptedWithTheDevicesHmacOnly()
        {
            var enrolled = await EnrollmentProcessor.EnrollWithCredentials(server.Url, "CORP", DeviceUid, "alice", "alice-password");
            var hmac = JsonConvert.DeserializeObject<SimpleEnrollmentEntityResponse>(enrolled.Response).AWHMACKey;

            // Order matters. The HMAC with one extra character is refused and leaves the device
            // enrolled, so the true HMAC then succeeds, and repeating it fails because the device
            // is no longer enrolled.
            Assert.False(EnrollmentProcessor.UnenrollDevice(DateTime.MinValue, server.Url, hmac + "x", DeviceUid));
            Assert.True(EnrollmentProcessor.UnenrollDevice(DateTime.MinValue, server.Url, hmac, DeviceUid));
            Assert.False(EnrollmentProcessor.UnenrollDevice(DateTime.MinValue, server.Url, hmac, DeviceUid));
        }
    }
}
