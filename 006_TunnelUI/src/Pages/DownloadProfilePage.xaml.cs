/*
 * Polls the tunnel service over IPC until its configuration download ends. GetDownloadStatusAsync
 * calls GetDownloadStatus about once a second and stores each result in DownloadStatus. It returns
 * true on VPN_CONFIG_SUCCESS_ALL and false on VPN_CONFIG_FAILED or once Exited is true. The
 * constructor stores the IPC client and shows the loader.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using System.Windows.Controls;
using AgentEnrollment.WebApi;
using IPCInterface;
using VPNCommon;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for DownloadProfilePage.xaml
    /// </summary>
    public partial class DownLoadProfilePage : Page
    {
        /// <summary>
        /// Static, so it is shared by all instances and reassigned by each constructor.
        /// </summary>
        private static Log4Net Logger { get; set; }

        private bool Exited { get; set; }

        private IIPCController TunnelIpcClient { get; }

        public TUNNEL_CONFIG_STATE DownloadStatus { get; set; }

        public DownLoadProfilePage(IIPCController tunnelIpcClient)
        {
            Logger = Log4Net.GetLogger();
            this.InitializeComponent();
            TunnelIpcClient = tunnelIpcClient;
            Loader.Visibility = System.Windows.Visibility.Visible;
        }

        public TUNNEL_CONFIG_STATE GetDownloadStatus()
        {
            // Returned unchanged when the IPC call throws, so a failed call reads as not
            // initialized and polling goes on.
            TUNNEL_CONFIG_STATE configState = TUNNEL_CONFIG_STATE.VPN_CONFIG_NOT_INITIALIZED;

            try
            {
                configState = TunnelIpcClient.GetConfigState();

                // Tests the state stored by the previous poll, not configState. When that state
                // maps to failed, the service is also asked for the disconnect reason, and the
                // returned value is not used here.
                if (Util.GetConfigState(DownloadStatus) == TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED)
                {
                    TunnelIpcClient.GetDisconnectReason();
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "GetDownloadStatus");
            }

            return configState;
        }

        public async Task<bool> GetDownloadStatusAsync()
        {
            var result = false;

            while (!Exited)
            {
                DownloadStatus = GetDownloadStatus();

                // The raw status is mapped through Util.GetConfigState before it is compared.
                var state = Util.GetConfigState(DownloadStatus);

                if (state == TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL)
                {
                    result = true;
                    break;
                }

                if (state == TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED)
                {
                    break;
                }
                // Any other state, including not initialized, waits one second and polls again.
                // The await leaves the calling thread free between polls.
                await Task.Delay(1000);
            }

            return result;
        }
    }
}
