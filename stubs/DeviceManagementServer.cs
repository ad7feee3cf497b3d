// Stand-in for the device-management server and its discovery service, which can't be had here:
// an HTTP server on 127.0.0.1 at the port of its settings (standins.json, "DeviceManagementServer").
// It knows the e-mail domains, groups, users and devices of its settings, keeps the devices it
// enrolls in memory, and answers GET requests:
//   /enrollment/discovery?domain=D   the server and group of an e-mail domain
//   /enrollment/health               the server's version
//   /enrollment/group?groupid=G      how the group signs in
//   /enrollment/login?groupid=G      Basic user name and password, answered with a one-time token
//   /enrollment/saml?groupid=G&username=U&password=P   the identity provider's page of a SAML
//                                    group: a redirect to the wizard's callback with a one-time token
//   /enrollment/token?token=T&deviceuid=U   enrolls the device and answers its HMAC key
//   /enrollment/unenroll             signed by the device's HMAC key
//   /tunnel/configuration            signed by the device's HMAC key: its tunnel profile
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using AgentEnrollment.WebApi;
using Enrollment.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TunnelClient.Entity;

namespace StandIns
{
    public sealed class DeviceManagementServer : IDisposable
    {
        public class Settings
        {
            public int Port { get; set; }
            /// <summary>The port of the gateway that the tunnel profile names, on 127.0.0.1.</summary>
            public int GatewayPort { get; set; }
            public string Version { get; set; }
            /// <summary>E-mail domain to group identifier.</summary>
            public Dictionary<string, string> Domains { get; set; }
            /// <summary>Group identifier to user name to password.</summary>
            public Dictionary<string, Dictionary<string, string>> Groups { get; set; }
            /// <summary>The groups that sign in through the identity provider page.</summary>
            public List<string> SamlGroups { get; set; }
            /// <summary>Device UDID to the enrolled device.</summary>
            public Dictionary<string, Device> Devices { get; set; }
            /// <summary>The tunnel profile; the gateway and the group's ids are filled per device.</summary>
            public JObject Profile { get; set; }
        }

        public class Device
        {
            public string GroupId { get; set; }
            public string UserName { get; set; }
            public string HmacKey { get; set; }
        }

        private static readonly string[] SignedHeaders = { "If-Modified-Since", "If-Match", "If-None-Match", "If-Unmodified-Since", "Range" };

        private readonly Settings settings;
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Device> devices;
        private readonly ConcurrentDictionary<string, Device> tokens = new ConcurrentDictionary<string, Device>();

        public DeviceManagementServer(Settings settings)
        {
            this.settings = settings;
            devices = new ConcurrentDictionary<string, Device>(settings.Devices);
            Url = "http://127.0.0.1:" + settings.Port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The server URL that its answers name, e.g. http://127.0.0.1:8090.</summary>
        public string Url { get; }

        public static Settings Load(string file)
        {
            return JObject.Parse(File.ReadAllText(file))["DeviceManagementServer"].ToObject<Settings>();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    var answer = Answer(context.Request);
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer.Value, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
                    context.Response.StatusCode = answer.Key;
                    if (answer.Key == 302)
                    {
                        context.Response.RedirectLocation = (string)answer.Value;
                    }
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine("DeviceManagementServer: {0}", e.Message);
                    context.Response.Abort();
                }
            }
        }

        private KeyValuePair<int, object> Answer(HttpListenerRequest request)
        {
            var query = request.QueryString;
            string groupId = query["groupid"] ?? string.Empty;
            switch (request.Url.AbsolutePath.ToLowerInvariant())
            {
                case "/enrollment/discovery":
                    var domain = settings.Domains.Keys.FirstOrDefault(d => string.Equals(d, query["domain"], StringComparison.OrdinalIgnoreCase));
                    return domain == null
                        ? Fail(404, "No server is known for this e-mail domain.", null)
                        : Ok(new AutoDiscoveryResponseEntity { NextStep = Step(EnrollmentRequestType.ServerUrl), ServerUrl = Url, GroupId = settings.Domains[domain] });
                case "/enrollment/health":
                    return Ok(new ServerHealthCheckResponse { Version = settings.Version });
                case "/enrollment/group":
                    return !settings.Groups.ContainsKey(groupId)
                        ? Fail(404, "The group identifier is not valid.", null)
                        : settings.SamlGroups.Contains(groupId)
                            ? Ok(new { NextStep = Step(EnrollmentRequestType.EmbeddedBrowser), authenticationType = "SAML", RedirectUrl = Url + "/enrollment/saml?groupid=" + Uri.EscapeDataString(groupId), ServerUrl = Url, GroupId = groupId })
                            : Ok(new { NextStep = Step(EnrollmentRequestType.Credential), authenticationType = "NORMAL", ServerUrl = Url, GroupId = groupId });
                case "/enrollment/login":
                    return Login(request.Headers["Authorization"], groupId);
                case "/enrollment/saml":
                    var userName = query["username"] ?? string.Empty;
                    var samlToken = Token(groupId, userName, query["password"]);
                    return samlToken == null
                        ? Fail(401, "The user name or password is not valid.", "1001")
                        : new KeyValuePair<int, object>(302, "awbfs://samlauthentication/?userid=" + Uri.EscapeDataString(userName) + "&token=" + samlToken);
                case "/enrollment/token":
                    return Enroll(query["token"], query["deviceuid"]);
                case "/enrollment/unenroll":
                    var uid = Authenticate(request);
                    return uid != null && devices.TryRemove(uid, out Device removed)
                        ? Ok(new { Status = "Success" })
                        : Fail(401, "The request is not signed by an enrolled device.", null);
                case "/tunnel/configuration":
                    uid = Authenticate(request);
                    return uid == null ? Fail(401, "The request is not signed by an enrolled device.", null) : Ok(Profile(devices[uid]));
                default:
                    return Fail(404, "Not found.", null);
            }
        }

        private KeyValuePair<int, object> Login(string authorization, string groupId)
        {
            string[] credentials = { string.Empty, string.Empty };
            if (authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
            }
            var token = Token(groupId, credentials[0], credentials[1]);
            if (token == null)
            {
                return Fail(401, "The user name or password is not valid.", "1001");
            }
            return Ok(new
            {
                NextStep = Step(EnrollmentRequestType.HandleAuthAndEnrollAsync),
                TokenUrl = Url + "/enrollment/token?groupid=" + Uri.EscapeDataString(groupId) + "&token=" + token,
                ServerUrl = Url,
                GroupId = groupId
            });
        }

        /// <summary>
        /// A one-time token for a user of the group whose password matches, else null.
        /// </summary>
        private string Token(string groupId, string userName, string password)
        {
            if (!settings.Groups.TryGetValue(groupId, out var users) || !users.TryGetValue(userName, out var stored) || stored != password)
            {
                return null;
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = new Device { GroupId = groupId, UserName = userName };
            return token;
        }

        private KeyValuePair<int, object> Enroll(string token, string deviceUid)
        {
            if (string.IsNullOrEmpty(deviceUid) || token == null || !tokens.TryRemove(token, out var device))
            {
                return Fail(401, "The token is not valid.", null);
            }
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }
            device.HmacKey = Convert.ToBase64String(key);
            devices[deviceUid] = device;
            return Ok(new SimpleEnrollmentEntityResponse
            {
                Status = "Success",
                Description = string.Empty,
                AWHMACKey = device.HmacKey,
                Username = device.UserName,
                IsEulaAcceptanceRequired = "False"
            });
        }

        /// <summary>
        /// Signs the request again, as HmacWrapper does, with the key of the device it names and
        /// the date it carries; the device's UDID when the signatures agree, else null.
        /// </summary>
        private string Authenticate(HttpListenerRequest request)
        {
            var uid = request.Headers["aw-device-uid"];
            if (uid == null || !devices.TryGetValue(uid, out var device) ||
                !DateTime.TryParseExact(request.Headers["Date"], "M/d/yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return null;
            }
            var signer = new WsoHttpClient(new HttpClient());
            foreach (var header in SignedHeaders.Where(h => request.Headers[h] != null))
            {
                signer.Request.DefaultRequestHeaders.TryAddWithoutValidation(header, request.Headers[header]);
            }
            signer.SignPayload(request.Url, request.HttpMethod, uid, device.HmacKey, string.Empty, null, request.Headers["aw-auth-group-id"], null, date);
            return signer.Request.DefaultRequestHeaders.GetValues("Authorization").First() == request.Headers["Authorization"] ? uid : null;
        }

        /// <summary>
        /// The profile of the settings, with the gateway on 127.0.0.1 and the device's group as
        /// the organization group of each section.
        /// </summary>
        private TunnelPaylodRoot Profile(Device device)
        {
            var profile = settings.Profile.ToObject<TunnelPaylodRoot>();
            string ogUuid;
            using (var md5 = MD5.Create())
            {
                ogUuid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(device.GroupId))).ToString();
            }
            profile.meta.gateway.og_uuid = profile.meta.device_traffic_rule_set.og_uuid = profile.meta.configuration.og_uuid = ogUuid;
            profile.gateway = new Gateway { host = "127.0.0.1", port = settings.GatewayPort, tls_server_certificates = new List<TlsServerCertificate>() };
            TunnelEntityUtil.UpdateEntityFromMeta(profile);
            return profile;
        }

        private static NextStep Step(EnrollmentRequestType type)
        {
            return new NextStep { Type = (int)type };
        }

        private static KeyValuePair<int, object> Ok(object body)
        {
            return new KeyValuePair<int, object>(200, body);
        }

        private static KeyValuePair<int, object> Fail(int status, string description, string statusCode)
        {
            return new KeyValuePair<int, object>(status, new SimpleEnrollmentEntityResponse { Status = "Failure", Description = description, StatusCode = statusCode });
        }
    }
}
