/*
 * Backs the enrollment details window with the enrolled server, group, device serial number and
 * enrollment state read from the tunnel model. BackgroundUpdatePolling reads these on a worker
 * task every 1.5 seconds and hands each value to ViewContext so the bound properties change on the
 * view's thread. That loop, like the download-status wait, stops once the window raises Closed.
 * ViewContext must be assigned before polling starts. The remaining methods forward sync and
 * unenroll requests to the model.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using TunnelUI.Model;
using TunnelUI.View;
using VPNCommon;

namespace TunnelUI.ViewModel
{
    /// <summary>The enrollment details view model.</summary>
    public class EnrollmentDetailsViewModel : INotifyPropertyChanged
    {
        #region Private Members
        /// <summary>
        /// Delay between polling passes in BackgroundUpdatePolling, in milliseconds.
        /// </summary>
        private const int UpdateRateMilliseconds = 1500;

        private string enrollmentServer;
        private string enrollmentGroup;
        private string deviceSerialNumber;
        private bool enrollmentStatus;

        #endregion Private Members

        #region Public Members

        /// <summary> The enrollment details view model. </summary> <param name="view"> The view. </param>
        public EnrollmentDetailsViewModel(EnrollmentDetails view, BradaDorModel model)
        {
            TunnelModel = model;
            Tunnelview = view;
            // Closing the window is the only thing that sets Exited, which ends both polling
            // loops.
            view.Closed += (s, e) => Exited = true;
        }

        /// <summary>The property changed handler.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public SynchronizationContext ViewContext { get; set; }

        /// <summary>Gets or sets The window.</summary>
        public EnrollmentDetails Tunnelview { get; set; }

        /// <summary>Gets or sets The tunnel model.</summary>
        public BradaDorModel TunnelModel { get; set; }

        /// <summary>Gets or sets The download status.</summary>
        public TUNNEL_CONFIG_STATE DownloadStatus { get; set; }

        public string EnrollmentServer
        {
            get { return enrollmentServer; }
            set
            {
                enrollmentServer = value;
                NotifyPropertyChanged("EnrollmentServer");
            }
        }

        public bool EnrollmentStatus
        {
            get { return enrollmentStatus; }
            set
            {
                enrollmentStatus = value;
                NotifyPropertyChanged("EnrollmentStatus");
            }
        }

        public string EnrollmentGroup
        {
            get { return enrollmentGroup; }
            set
            {
                enrollmentGroup = value;
                NotifyPropertyChanged("EnrollmentGroup");
            }
        }

        /// <summary>
        /// Its PropertyChanged name matches this spelling, so bindings must use DeviceDerailNumber
        /// as written.
        /// </summary>
        public string DeviceDerailNumber
        {
            get { return deviceSerialNumber; }
            set
            {
                deviceSerialNumber = value;
                NotifyPropertyChanged("DeviceDerailNumber");
            }
        }

        #endregion Public Members

        #region Private Methods
        private bool Exited { get; set; }

        public void StartSync()
        {
            TunnelModel.SetEnrollmentStatus(true);
        }

        public void BackgroundUpdatePolling()
        {
            // Fire-and-forget: the task is discarded, so an exception inside it, such as one from
            // a null ViewContext, just ends polling without reaching the caller.
            _ = Task.Factory.StartNew(() =>
            {
                while (!Exited)
                {
                    EnrolledDeviceDetails enrolledDeviceDetails = TunnelModel.GetEnrolledDeviceDetails();
                    // Fields are written directly so no PropertyChanged is raised on the worker
                    // thread; the Send calls below assign the same values through the setters on
                    // the view context.
                    this.enrollmentServer = enrolledDeviceDetails.EnrollmentServer;
                    this.enrollmentGroup = enrolledDeviceDetails.GroupID;
                    this.deviceSerialNumber = enrolledDeviceDetails.DeviceSerialNumber;
                    this.enrollmentStatus = TunnelModel.GetEnrollmentStatus();

                    // Send is synchronous, so the worker waits for each update to run on the view
                    // context before the next one.
                    ViewContext.Send(x => { EnrollmentServer = this.enrollmentServer; }, null);
                    ViewContext.Send(x => { EnrollmentGroup = this.enrollmentGroup; }, null);
                    ViewContext.Send(x => { DeviceDerailNumber = this.deviceSerialNumber; }, null);
                    ViewContext.Send(x => { EnrollmentStatus = this.enrollmentStatus; }, null);
                    Thread.Sleep(UpdateRateMilliseconds);
                }
            });
        }
        /// <summary>
        /// Runs the unenroll request on a background task and returns at once, without reporting
        /// the result.
        /// </summary>
        public void UnEnrollDevice()
        {
            _ = Task.Factory.StartNew(() =>
            {
                TunnelModel.UnenrollDevice(status: true);
            });
        }
        public void SetEnrollmentStatus()
        {
            TunnelModel.SetEnrollmentStatus(true);
        }
        /// <summary>
        /// Polls the model once a second; returns true on VPN_CONFIG_SUCCESS_ALL, false on
        /// VPN_CONFIG_FAILED or when the window has closed, and keeps waiting on any other state.
        /// </summary>
        public async Task<bool> GetDownloadStatusAsync()
        {
            bool returnStatus = false;
            while (!Exited)
            {
                DownloadStatus = TunnelModel.GetDownloadStatus();
                // DownloadStatus keeps the raw value from the model; only the state mapped by
                // Util.GetConfigState is compared.
                TUNNEL_CONFIG_STATE downloadState = Util.GetConfigState(DownloadStatus);
                if (downloadState == TUNNEL_CONFIG_STATE.VPN_CONFIG_SUCCESS_ALL)
                {
                    returnStatus = true;
                    break;
                }
                else if(downloadState == TUNNEL_CONFIG_STATE.VPN_CONFIG_FAILED)
                {
                    break;
                }
                await Task.Delay(1000);
            }
            return returnStatus;
        }

        /// <summary> The on notify property changed. </summary> <param name="info"> The info. </param>
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion Private Methods
    }
}
