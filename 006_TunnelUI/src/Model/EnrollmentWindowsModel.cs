/*
 * Wraps the tunnel IPC client so the enrollment window can read and set enrollment and
 * configuration state. Each public method calls the IPC controller inside a try block. If the call
 * throws, the method logs the exception and returns its default (false, or the default
 * TUNNEL_CONFIG_STATE) instead of rethrowing. Callers therefore cannot tell a failed IPC call from
 * a real negative answer.
 */
using Enrollment.Entity;
using IPCInterface;
using System;
using VPNCommon;

namespace TunnelUI.Model
{
    public class EnrollmentWindowsModel
    {
        #region PRIVATE PROPERTIES

        /// <summary>
        /// Static, so every instance shares one logger, and each constructor call reassigns it.
        /// </summary>
        private static Log4Net Logger { get; set; }

        private IIPCController TunnelIpcClient { get; }

        private ViewModel.EnrollmentWindowViewModel EnrollmentViewModel { get; }

        #endregion PRIVATE PROPERTIES

        #region CONSTRUCTION

        public EnrollmentWindowsModel(IIPCController tunnelIpcClient, ViewModel.EnrollmentWindowViewModel viewmodel)
        {
            Logger = Log4Net.GetLogger();
            this.EnrollmentViewModel = viewmodel;
            this.TunnelIpcClient = tunnelIpcClient;
        }

        #endregion CONSTRUCTION Tunnelconfig

        #region PUBLIC METHODS
        /// <summary>
        /// This function sets the enrollment status : whether enrolled or not
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool SetEnrollmentStatus(bool status)
        {
            // Stays false when the IPC call throws, so a failure reads as "not set".
            bool ret = false;         
            try
            {
                Logger.DebugLog($"TunnelModel::SetEnrollmentStatus: {status}");
                // The IPC method takes an integer flag, so true is sent as 1 and false as 0.
                ret = this.TunnelIpcClient.SetEnrollmentStatus(status == true ? 1 : 0);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC SaveEnrollmentSettings, please check the Tunnel service is running");
            }
            return ret;
        }
        /// <summary>
        /// This function gets the config status.
        /// </summary>
        /// returns true of false, whether enrolled or not
        public bool GetEnrollmentStatus()
        {
            bool ret = false;

            try
            {
                ret = TunnelIpcClient.GetEnrollmentStatus();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC GetEnrollmentStatus, please check the Tunnel service is running");
            }

            // Logged after the catch, so a failed call is also logged, as False.
            Logger.DebugLog("GetEnrollmentStatus Config : {0}", ret);
            return ret;
        }
        /// <summary>
        /// This function gets the downloaded state
        /// </summary> 
        /// <returns></returns>
        public TUNNEL_CONFIG_STATE GetDownloadStatus()
        {
            // Returned unchanged if GetConfigState throws.
            TUNNEL_CONFIG_STATE state = default(TUNNEL_CONFIG_STATE);
            try
            {
                    state = TunnelIpcClient.GetConfigState();
                // On a beacon failure the disconnect reason is requested as well; the state
                // returned is still the one read above.
                if(state == TUNNEL_CONFIG_STATE.VPN_CONFIG_BEACON_FAILED)
                {
                    TunnelIpcClient.GetDisconnectReason();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "GetDownloadStatus");
            }
            return state;
        }
        #endregion PUBLIC METHODS
    }
}
