/*
 * Shows a device's enrollment details in a dialog centered on its owner. Unenrollment, sync and
 * status polling are left to EnrollmentDetailsViewModel, which also receives the window itself.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

using TunnelUI.Model;
using VPNCommon;
using IPCInterface;
using TunnelGrpc;
using VPNUtils;

namespace TunnelUI.View
{
    /// <summary>
    /// Interaction logic for EnrollmentDetails.xaml
    /// </summary>
    public partial class EnrollmentDetails : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EnrollmentDetails(Window owner,BradaDorModel tunnelModel)
        {
            InitializeComponent();
            this.Owner = owner;

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            this.tunnelModel = tunnelModel;  
            this.ViewModel = new TunnelUI.ViewModel.EnrollmentDetailsViewModel(this, tunnelModel);
            this.DataContext = ViewModel;
        }

        private TunnelUI.ViewModel.EnrollmentDetailsViewModel ViewModel { get; }
        private BradaDorModel tunnelModel;

        public void GetEnrollmentdetails()
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The reconfigure button is disabled before unenrollment starts, and nothing here
            // enables it again.
            BtnReconfig.IsEnabled = false;
            ViewModel.UnEnrollDevice();
        }

        private async void Button_Sync(object sender, RoutedEventArgs e)
        {
            // The sync button is disabled while the status is set and the download status is
            // awaited. The awaited result is assigned, then the button is set back to true, so it
            // ends enabled whatever the result.
            BtnSync.IsEnabled = false;
            ViewModel.SetEnrollmentStatus();
            BtnSync.IsEnabled = await ViewModel.GetDownloadStatusAsync();
            BtnSync.IsEnabled = true;
        }

        /// <summary>
        /// Runs on the UI thread, so the view model receives the dispatcher's synchronization
        /// context before its polling starts.
        /// </summary>
        private void EnrollmentDetails_Loaded(object sender, RoutedEventArgs e)
        {
            ((TunnelUI.ViewModel.EnrollmentDetailsViewModel)this.DataContext).ViewContext =
                    System.Threading.SynchronizationContext.Current;
            ViewModel.BackgroundUpdatePolling();
        }
    }
}
