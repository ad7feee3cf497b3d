/*
 * Collects a server URL and group identifier, sends both to the view model, and on success passes
 * the reply to the main enrollment window. Next is enabled only while both boxes are non-empty;
 * key and focus events keep this up to date and colour each border on its own. Enter in either box
 * runs the same path as clicking Next. Back rebuilds the email page, pre-filled with the current
 * server text.
 */
using AgentEnrollment;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TunnelUI.Resources;
using VPNCommon;
using Application = System.Windows.Application;
namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for ValidateGroupIdentifier.xaml
    /// </summary>
    public partial class ValidateGroupIdentifier : Page
    {
        private Timer tm = new Timer(100);
        private static Log4Net Logger { get; set; }
        private TunnelUI.ViewModel.ValidateGroupIdentifierViewModel ViewModel { get; }
        /// <summary>
        /// Both boxes are pre-filled from the arguments, the loader starts hidden, and focus goes
        /// to the group identifier. Validation runs at once, so pre-filled values already enable
        /// Next.
        /// </summary>
        public ValidateGroupIdentifier(string strServer, string groupId)
        {
            Logger = Log4Net.GetLogger();
            InitializeComponent();
            ViewModel = new TunnelUI.ViewModel.ValidateGroupIdentifierViewModel(this);
            txtGroupId.Text = groupId;           
            txtServer.Text = strServer;            
            Loader.Visibility = Visibility.Hidden;
            txtGroupId.Focus();
            ValidateUserInput();
        }

        private async void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            Keyboard.ClearFocus();
            // No trimming is done, so whitespace counts as input both here and in
            // `ValidateUserInput`.
            if (!string.IsNullOrEmpty(txtServer.Text) && !string.IsNullOrEmpty(txtGroupId.Text))
            {
                Loader.Visibility = Visibility.Visible;
                this.btnNext.IsEnabled = false;
                ViewModel.ServerUrl = txtServer.Text;
                ViewModel.GroupId = txtGroupId.Text;
                txtServer.IsEnabled = false;
                txtGroupId.IsEnabled = false;
                // While the request is awaited, the loader is shown and both boxes and Next are
                // disabled.
                var result = await ViewModel.ProcessRequest();
                if (result.Success)
                {
                    var window = (Application.Current.MainWindow as EnrollmentWindows);
                    var enrollmentResponse = new Enrollment.Entity.EnrollmentResponse
                    {
                        JsonResponseString = result.Response,
                        Success = result.Success
                    };
                    window.InvokeCallBackAfterProcess(enrollmentResponse);
                }
                else
                {
                    // The view model's message is shown as is, with no fallback text for an empty
                    // reply.
                    lblErrorText.Content = result.Response;
                    // Only the text boxes are re-enabled here. Next is re-enabled when a later key
                    // or focus event runs `ValidateUserInput` with both fields filled.
                    txtServer.IsEnabled = true;
                    txtGroupId.IsEnabled = true;
                }
                // Runs after both outcomes, so the loader is hidden whether or not the request
                // succeeded.
                tm.Enabled = false;
                Loader.Visibility = Visibility.Hidden;  
            }
            else
            {
                btnNext.IsEnabled = true;
            }
           
        }

        private void TxtGroupId_KeyUp(object sender, KeyEventArgs e)
        {
            ValidateUserInput();
            if ((e.Key == Key.Return))
            {
                BtnNext_Click(sender, e);
            }
        }

        private void TxtServer_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateUserInput();
        }
       
        private void TxtGroupId_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateUserInput();
        }

        private void TxtServer_KeyUp(object sender, KeyEventArgs e)
        {
            ValidateUserInput();
            if ((e.Key == Key.Return))
            {
                BtnNext_Click(sender, e);
            }
        }
        /// <summary>
        /// Next is enabled only when both fields are non-empty. Each border is green when its own
        /// field has text and light gray when empty. For example, server "vpn" with an empty group
        /// id gives a green server border, a gray group border and Next disabled.
        /// </summary>
        private void ValidateUserInput()
        {
            if (!string.IsNullOrEmpty(txtServer.Text) && !string.IsNullOrEmpty(txtGroupId.Text))
            {
                txtGroupId.BorderBrush = Brushes.Green;
                txtServer.BorderBrush = Brushes.Green;
                this.btnNext.IsEnabled = true;
            }
            else
            {
                if (string.IsNullOrEmpty(txtServer.Text))
                {
                    txtServer.BorderBrush = Brushes.LightGray;
                }
                else
                {
                    txtServer.BorderBrush = Brushes.Green;
                }
                if (string.IsNullOrEmpty(txtGroupId.Text))
                {
                    txtGroupId.BorderBrush = Brushes.LightGray;
                }
                else
                {
                    txtGroupId.BorderBrush = Brushes.Green;
                }
                this.btnNext.IsEnabled = false;
            }
        }

        /** Style animation control events */

        private void TxtGroupId_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown fires before the key's character reaches the box, so this sees the old text;
            // the KeyUp handler re-validates with the updated text.
            ValidateUserInput();
        }

        private void TxtServer_KeyDown(object sender, KeyEventArgs e)
        {
            ValidateUserInput();
        }

        /** End Style animation control events */

        private void btnback_Click(object sender, RoutedEventArgs e)
        {
            // The server text is carried back so the email page opens pre-filled. Navigation goes
            // through the main window's frame and `CurrentPage` rather than this page's
            // `NavigationService`.
            var emailEnrollmentPage = new EmailEnrollmentPage(txtServer.Text);
            var window = (Application.Current.MainWindow as EnrollmentWindows);
            window.CurrentPage = emailEnrollmentPage;
            window._mainFrame.Navigate(window.CurrentPage);

        }
    }
}
