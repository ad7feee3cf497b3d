using System;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using AgentEnrollment.EnrollmentInfo;
using AgentEnrollment.WebApi;
using Enrollment.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VPNCommon;

namespace AgentEnrollment.Processor
{
    /// <summary>
    /// The enrollment calls of the wizard and the service. Each answers with Success and, in
    /// Response, the server's JSON, whose NextStep.Type names the wizard's next page; a failed call
    /// gives the server's description, or an empty text when no server answered.
    /// </summary>
    public static class EnrollmentProcessor
    {
        private static readonly Log4Net Log = Log4Net.GetLogger();

        /// <summary>
        /// Asks the discovery service, whose address is the DiscoveryServiceUrl setting, for the
        /// server and group of an e-mail domain. The call is signed with the discovery HMAC.
        /// </summary>
        public static async Task<WebHandlerResponse> DiscoveryHostGroupAsync(string emailDomain)
        {
            var provider = EnrollmentInfoProvider.Instance;
            var discoveryUrl = Convert.ToString(Util.FetchConfigurationFromDeviceProfileRegistry(Constants.REG_DISCOVERYSERVICEURL, string.Empty, typeof(string), false));
            return await GetAsync(() => new WebCallRequest(GetUri(discoveryUrl, "enrollment/discovery?domain=" + Uri.EscapeDataString(emailDomain)),
                provider.GetDeviceDiscoveryHMac(), true, provider.GetDeviceDiscoveryBundleId(), provider.GetDeviceUid()));
        }

        /// <summary>
        /// Checks that a server answers with its version; the answer is the ServerUrl step for the
        /// server as it was given, with the group identifier still to enter.
        /// </summary>
        public static async Task<WebHandlerResponse> ValidateServer(string serverHost)
        {
            var response = await GetAsync(() => new WebCallRequest(GetUri(serverHost, "enrollment/health")));
            if (response.Success)
            {
                response.Success = !string.IsNullOrEmpty(JsonConvert.DeserializeObject<ServerHealthCheckResponse>(response.Response).Version);
                response.Response = response.Success ? JsonConvert.SerializeObject(new AutoDiscoveryResponseEntity
                {
                    NextStep = new NextStep { Type = (int)EnrollmentRequestType.ServerUrl },
                    ServerUrl = serverHost,
                    GroupId = string.Empty
                }) : string.Empty;
            }
            return response;
        }

        /// <summary>
        /// Checks a group identifier on the server; the answer names how the group signs in.
        /// </summary>
        public static async Task<WebHandlerResponse> ValidateGroupIdentifier(string server, string groupId)
        {
            return await GetAsync(() => new WebCallRequest(GetUri(server, "enrollment/group?groupid=" + Uri.EscapeDataString(groupId))));
        }

        /// <summary>
        /// Signs in to the group with user name and password, then enrolls the device with the
        /// one-time token of the answer's TokenUrl. On failure Response is the resource key of the
        /// error code, e.g. SERVER_STATUS_CODE_AUTH_1001.
        /// </summary>
        public static async Task<WebHandlerResponse> EnrollWithCredentials(string server, string groupId, string deviceUid, string userName, string password)
        {
            var response = await GetAsync(() => new WebCallRequest(GetUri(server, "enrollment/login?groupid=" + Uri.EscapeDataString(groupId)))
            {
                UserName = userName,
                Password = password
            });
            if (response.Success)
            {
                var tokenUrl = new Uri(JObject.Parse(response.Response).Value<string>("TokenUrl"));
                response = await GetHMACFromToken(server, deviceUid, HttpUtility.ParseQueryString(tokenUrl.Query)["token"]);
            }
            if (!response.Success)
            {
                response.Response = response.ErrorCode <= EnrollmentErrorCode.SERVER_STATUS_CODE_AUTH_1006
                    ? "SERVER_STATUS_CODE_AUTH_" + (1000 + response.ErrorCode)
                    : response.ErrorCode == EnrollmentErrorCode.SERVER_STATUS_CODE_INTERNAL_ERROR
                        ? nameof(EnrollmentErrorCode.SERVER_STATUS_CODE_INTERNAL_ERROR)
                        : nameof(EnrollmentErrorCode.STATUS_CODE_AUTH_UNKNOWN);
            }
            return response;
        }

        /// <summary>
        /// Enrolls the device with a one-time token; Response is the SimpleEnrollmentEntityResponse
        /// JSON with the device's HMAC key, and deviceUdid the device it was given for.
        /// </summary>
        public static async Task<WebHandlerResponse> GetHMACFromToken(string server, string deviceUid, string accessToken)
        {
            var response = await GetAsync(() => new WebCallRequest(GetUri(server, "enrollment/token?token=" + Uri.EscapeDataString(accessToken) + "&deviceuid=" + Uri.EscapeDataString(deviceUid))));
            response.deviceUdid = deviceUid;
            return response;
        }

        /// <summary>
        /// Unenrolls the device with a request signed by its HMAC key, dated serverTime or, when
        /// that is DateTime.MinValue, the local clock. True once the server has accepted.
        /// </summary>
        public static bool UnenrollDevice(DateTime serverTime, string serverUrl, string hmac, string deviceUdid)
        {
            return Task.Run(() => GetAsync(() => new WebCallRequest(GetUri(serverUrl, "enrollment/unenroll"), hmac, true, EnrollmentInfoProvider.Instance.GetBundleId(), deviceUdid)
            {
                ServerDateTime = serverTime
            })).Result.Success;
        }

        /// <summary>
        /// A server given without a scheme is reached over https.
        /// </summary>
        public static Uri GetUri(string server, string pathAndQuery)
        {
            return new Uri((server.Contains("://") ? server : "https://" + server).TrimEnd('/') + "/" + pathAndQuery);
        }

        /// <summary>
        /// Success needs a 2xx status and a body that Util.CheckForSuccess accepts. A failed answer
        /// maps the server's StatusCode 1001 to 1006 into ErrorCode 1 to 6, a 5xx status into the
        /// internal error and anything else, no answer included, into the unknown code.
        /// </summary>
        private static async Task<WebHandlerResponse> GetAsync(Func<WebCallRequest> request)
        {
            var handlerResponse = new WebHandlerResponse { Response = string.Empty, ErrorCode = EnrollmentErrorCode.STATUS_CODE_AUTH_UNKNOWN };
            try
            {
                var response = await WebCallWrapper.WebCall.GetDataAsync(request());
                if (response.IsSuccessStatusCode && Util.CheckForSuccess(response.ResponseContent, out string status))
                {
                    handlerResponse.Success = true;
                    handlerResponse.ErrorCode = 0;
                    handlerResponse.Response = response.ResponseContent;
                }
                else
                {
                    var error = JsonConvert.DeserializeObject<SimpleEnrollmentEntityResponse>(response.ResponseContent);
                    Log.ErrorLog("Enrollment call failed: {0} {1}", response.StatusCode, error?.Description);
                    handlerResponse.Response = error?.Description ?? string.Empty;
                    if (int.TryParse(error?.StatusCode, out int code) && code >= 1001 && code <= 1006)
                    {
                        handlerResponse.ErrorCode = code - 1000;
                    }
                    else if ((int)response.StatusCode >= (int)HttpStatusCode.InternalServerError)
                    {
                        handlerResponse.ErrorCode = EnrollmentErrorCode.SERVER_STATUS_CODE_INTERNAL_ERROR;
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(e, "Enrollment call failed");
            }
            return handlerResponse;
        }
    }
}
