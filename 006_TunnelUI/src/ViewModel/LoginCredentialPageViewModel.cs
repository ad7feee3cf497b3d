using System;
using System.Threading.Tasks;
using AgentEnrollment.EnrollmentInfo;
using AgentEnrollment.Processor;
using AgentEnrollment.WebApi;
using IPCInterface;
using TunnelUI.Pages;
using VPNCommon;

namespace TunnelUI.ViewModel
{
    /// <summary>
    /// Enrolls the device with user name and password and saves the enrollment settings through
    /// the service, as EnrollmentProgressViewModel does for a token.
    /// </summary>
    public class LoginCredentialPageViewModel : IEnrollmentHandler
    {
        private static readonly Log4Net Logger = Log4Net.GetLogger();
        private readonly IIPCController tunnelIpcClient;

        public LoginCredentialPageViewModel(LoginCredentialPage view, IIPCController tunnelIpcClient)
        {
            this.tunnelIpcClient = tunnelIpcClient;
        }

        public string Server { get; set; }

        public string GroupId { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// On failure Response is the resource key of the server's error, e.g.
        /// SERVER_STATUS_CODE_AUTH_1001; null when the request could not be made.
        /// </summary>
        public async Task<WebHandlerResponse> ProcessRequest()
        {
            WebHandlerResponse retVal = null;
            try
            {
                retVal = await EnrollmentProcessor.EnrollWithCredentials(Server, GroupId, EnrollmentInfoProvider.Instance.GetDeviceUid(), UserName, Password);
                if (retVal.Success == true)
                {
                    var enrollment = new EnrollmentProgressViewModel(this.tunnelIpcClient, string.Empty, Server, GroupId);
                    if (await enrollment.SaveEnrollmentSettings(Server, GroupId, string.Empty, retVal.deviceUdid, retVal.Response) == false)
                    {
                        Logger.ErrorLog("Failed to save Hmac token");
                        retVal.Success = false;
                        retVal.Response = "Failed to save Hmac token";
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "Failed to enroll with credentials");
            }

            return retVal;
        }
    }
}
