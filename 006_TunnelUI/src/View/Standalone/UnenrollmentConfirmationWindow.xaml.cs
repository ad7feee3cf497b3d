/*
 * Confirmation dialog for unenrollment, owned by an AboutTunnelStandalone window whose unenroll
 * click attaches the confirm handler to this dialog's UnenrollButton. Cancel only closes it. On
 * any close, including after confirming, the Closed handler re-enables the parent's Unenroll and
 * sync controls and restores their colours and refresh icon.
 */
using System.Windows;

namespace TunnelUI.View.Standalone
{
    /// <summary>
    /// Interaction logic for UnenrollmentConfirmationWindow.xaml
    /// </summary>
    public partial class UnenrollmentConfirmationWindow : Window
    {
        private AboutTunnelStandalone Parent { get; }
        public UnenrollmentConfirmationWindow(AboutTunnelStandalone parent)
        {
            InitializeComponent();
            Parent = parent;
            // Restoration is tied to Closed rather than to Cancel, so it also runs when the parent
            // closes this window.
            Closed += (s, e) => { CloseWindow(); };
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CloseWindow()
        {
            Parent.Unenroll.IsEnabled = true;
            Parent.UnenrollText.Foreground = System.Windows.Media.Brushes.Red;
            Parent.Unenroll.Foreground = System.Windows.Media.Brushes.White;

            Parent.SyncConfig.IsEnabled = true;
            Parent.SyncText.Foreground = System.Windows.Media.Brushes.DodgerBlue;
            Parent.SyncImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("/Resources/Icons/Refresh/refresh.png", System.UriKind.Relative));

            Closed -= (s, e) => { CloseWindow(); };
        }
    }
}
