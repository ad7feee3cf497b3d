using System;
using System.ComponentModel;
using IPCInterface;
using TunnelUI.IPC;
using TunnelUI.Model;
using VPNCommon;

namespace TunnelUI.ViewModel
{
    /// <summary>
    /// View model of the enrollment wizard. Its IPC client, which the wizard's pages share, goes
    /// through the proxy that encrypts the enrollment settings with the key.
    /// </summary>
    public class EnrollmentWindowViewModel
    {
        private static readonly Log4Net Logger = Log4Net.GetLogger();

        /// <summary>
        /// The teardown of the transport chosen, run when the window closes.
        /// </summary>
        private readonly Action unregisterIpc;

        public EnrollmentWindowViewModel(EnrollmentWindows window, bool isTunVpnMode, string key)
        {
            if (isTunVpnMode)
            {
                var grpcTunnelService = new TunnelGrpcClient(key);
                this.unregisterIpc = grpcTunnelService.Dispose;
                TunnelIpcClient = grpcTunnelService.GetIPCController();
            }
            else
            {
                var tunnelService = new TunnelIpcClient(key);
                this.unregisterIpc = tunnelService.UnRegisterIpcClientChannel;
                TunnelIpcClient = tunnelService.GetIPCController();
            }

            EnrollmentModel = new EnrollmentWindowsModel(TunnelIpcClient, this);
        }

        public IIPCController TunnelIpcClient { get; }

        private EnrollmentWindowsModel EnrollmentModel { get; }

        public bool GetEnrollmentStatus()
        {
            return EnrollmentModel.GetEnrollmentStatus();
        }

        public bool SetEnrollmentStatus(bool status)
        {
            return EnrollmentModel.SetEnrollmentStatus(status);
        }

        public bool SetLogLevel(LOG_LEVEL nLevel)
        {
            try
            {
                return TunnelIpcClient.SetTunnelLogLevel(nLevel);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed IPC SetLogLevel, please check the Tunnel service is running");
            }

            return false;
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            this.unregisterIpc();
        }
    }
}
