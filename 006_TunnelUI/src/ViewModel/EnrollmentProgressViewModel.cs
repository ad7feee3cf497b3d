using AgentEnrollment.EnrollmentInfo;
using AgentEnrollment.Processor;
using AgentEnrollment.WebApi;
using IPCInterface;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using TunnelUI.Model;
using TunnelUI.Pages;
using VPNCommon;
using VPNUtils;

namespace TunnelUI.ViewModel
{
    /// <summary>
    /// This view model class is used to enroll the device with the token URL and save the enrollment settings
    /// </summary>
    public class EnrollmentProgressViewModel : IEnrollmentHandler
    {
        #region Private Members

        private static readonly Log4Net Logger = Log4Net.GetLogger();
        private string server;
        private string email;
        private string groupId;
        private string tokenUrl = string.Empty;

        #endregion Private Members

        #region Public Members

        /// <summary>
        /// EnrollmentProgressViewModel constructor
        /// </summary>
        /// <param name="tunnelIpcClient"> Tunnel IPC client </param>
        /// <param name="tokenUrl"> Token URL returned by LanvaRen </param>
        /// <param name="server"> server URL retrived from email addredd </param>
        /// <param name="groupid"> GroupId provided for the server </param>
        public EnrollmentProgressViewModel(IIPCController tunnelIpcClient, string tokenUrl, string server, string groupid)
        {
            TunnelIpcClient = tunnelIpcClient;
            // No email is collected on this path, so an empty email is always saved.
            this.email = string.Empty;
            this.tokenUrl = tokenUrl;
            this.server = server;
            this.groupId = groupid;
        }

        /// <summary>Gets The Tunnel ipc client.</summary>
        private IIPCController TunnelIpcClient { get; }

        /// <summary>
        /// Process enrollment 
        /// Retrive access token from tokenURL and invokes EnrollmentProcessor to get HMAC token
        /// </summary>
        /// <returns>The enrollment response</returns>
        public async Task<WebHandlerResponse> ProcessRequest()
        {
            var retVal = new WebHandlerResponse() { Success = false, Response = "enrollment failed." };
            try
            {
                string accessToken = string.Empty;
                // Only the first pair whose key equals "token" is used, for example
                // "a=1&token=xyz" gives "xyz". A value holding '=' splits into more than two parts
                // and is skipped. With no matching pair, the default failure response is returned.
                foreach (var item in this.tokenUrl.Split('&'))
                {
                    var kv = item.Split('=');
                    if (kv.Length == 2 && kv[0].CompareTo("token") == 0)
                    {
                        accessToken = kv[1];
                        string deviceUid = EnrollmentInfoProvider.Instance.GetDeviceUid();
                        retVal = await EnrollmentProcessor.GetHMACFromToken(this.server, deviceUid, accessToken);
                        if (retVal.Success == true)
                        {
                            // The settings saved are the Response text returned with the HMAC
                            // token.
                            if (await this.SaveEnrollmentSettings(this.server, this.groupId, this.email, retVal.deviceUdid, retVal.Response) == false)
                            {
                                Logger.ErrorLog("Failed to save Hmac token");
                                retVal.Success = false;
                                retVal.Response = "Failed to save Hmac token";
                            }
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // The response assigned last is returned, or the default failure if none was.
                Logger.LogException(e, "EnrollAsync");
            }
            return retVal;
        }

        /// <summary>
        /// Returns false when the IPC call fails or throws. The call itself is synchronous, so this
        /// completes before returning.
        /// </summary>
        public async Task<bool> SaveEnrollmentSettings(string serverUrl, string groupId, string emailId, string deviceUdid, string settings)
        {
            var resp = false;

            try
            {
                resp = TunnelIpcClient.SaveEnrollmentSettings(serverUrl, groupId, emailId, deviceUdid, settings);
                Logger.DebugLog($"EnrollmentProgressViewModel::SaveEnrollmentSettings {resp}");
            }
            catch (Exception e)
            {
                resp = false;
                Logger.LogException(e, "Failed IPC SaveEnrollmentSettings, please check the Tunnel service is running");
            }
            return await Task.FromResult(resp);
        }

        #endregion Public Members
    }
}
