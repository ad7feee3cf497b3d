using System.Windows;
using System.Windows.Controls;

namespace TunnelUI.View.Standalone
{
    /// <summary>
    /// Interaction logic for UnenrollmentConfirmationWindowNewUI.xaml
    /// </summary>
    public partial class UnenrollmentConfirmationWindowNewUI : Window
    {
        public Button UnenrollButtonControl => unenrollButton;
        private readonly Button unenrollButton;

        /// <summary>
        /// Meant to be shown with ShowDialog. Setting DialogResult closes the window and returns
        /// the choice, and WPF throws if the window was opened with Show.
        /// </summary>
        public UnenrollmentConfirmationWindowNewUI(Button unenrollButton)
        {
            InitializeComponent();
            this.unenrollButton = unenrollButton;
            Closed += (s, e) => { CloseWindow(); };
        }

        private void UnenrollButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true; // Return true for confirmation
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false; // Return false for cancellation
        }

        private void CloseWindow()
        {
            // The button passed in may be null. When it is present, it is re-enabled on every
            // close, whether the user confirmed or cancelled.
            if (unenrollButton != null)
            {
                unenrollButton.IsEnabled = true; // Re-enable the unenroll button in the new UI
            }
        }
    }
}
