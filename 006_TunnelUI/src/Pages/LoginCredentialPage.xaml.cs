/*
 * Login page that collects a user name and password for a server and group id handed in by the
 * previous page, then submits all four through LoginCredentialPageViewModel. Key and focus
 * handlers rerun ValidateUserInput so the Next button is enabled only while all four fields are
 * non-empty. Return in a credential box submits just like clicking Next. On success the response
 * is wrapped in an EnrollmentResponse and passed to the main EnrollmentWindows. On failure a
 * localized error is shown and the credential boxes are re-enabled. Back rebuilds the group
 * identifier page with the current server and group.
 */
using AgentEnrollment.WebApi;
using Enrollment.Entity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Timers;
using TunnelUI.Resources.ResourceManager;
using IPCInterface;
using TunnelUI.ViewModel;
using VPNCommon;
using Application = System.Windows.Application;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for LoginCredentialPage.xaml
    /// </summary>
    public partial class LoginCredentialPage : Page
    {
        /// <summary>
        /// True while the plain TextBox txtpass is shown in place of the masked PasswordBox
        /// txtPassword.
        /// </summary>
        private bool isPasswordVisible = false;    

        System.Timers.Timer tm = new System.Timers.Timer(100);
        #region PRIVATE PROPERTIES

        /// <summary>
        /// Static logger shared by all instances and reassigned by each constructor.
        /// </summary>
        private static Log4Net Logger { get; set; }

        private LoginCredentialPageViewModel ViewModel { get; }

        private IIPCController TunnelIpcClient { get; }
        #endregion PRIVATE PROPERTIES

        #region CONSTRUCTION
        public LoginCredentialPage(IIPCController tunnelIpcClient, string strServer,string groupId)
        {
            Logger = Log4Net.GetLogger();
            this.InitializeComponent();
            this.TunnelIpcClient = tunnelIpcClient;
            // The view model gets this page and the same IPC client.
            this.ViewModel = new LoginCredentialPageViewModel(this, tunnelIpcClient);
            this.txtServer.Text = strServer;
            this.txtGroupId.Text = groupId;
            // Next starts disabled, and the validation call at the end of the constructor
            // re-evaluates it against whatever the fields hold.
            this.btnNext.IsEnabled = false;
            this.lblErrorText.Visibility = Visibility.Hidden;
            this.Loader.Visibility = Visibility.Hidden;
            this.txtUserName.Focus();
            this.ValidateUserInput();
        }
        #endregion CONSTRUCTION

        #region PRIVATE METHODS

        /// <summary>
        /// Also called directly from the KeyUp handlers on Return, which can fire while Next is
        /// disabled. That is why all four fields are checked again here before anything is sent.
        /// </summary>
        private async void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            Keyboard.ClearFocus();
            if (!string.IsNullOrEmpty(txtUserName.Text) &&
                !string.IsNullOrEmpty(txtPassword.Password) &&
                !string.IsNullOrEmpty(txtServer.Text) &&
                !string.IsNullOrEmpty(txtGroupId.Text))
            {
                // ProcessRequest takes no arguments, so the inputs reach the view model through
                // these properties first.
                this.ViewModel.Server = txtServer.Text;
                this.ViewModel.GroupId = txtGroupId.Text;
                this.ViewModel.UserName = txtUserName.Text;
                this.ViewModel.Password = txtPassword.Password;
                this.btnNext.IsEnabled = false;

                // Shows the loader and locks the credential boxes while the request is awaited, so
                // they cannot be edited mid-request.
                this.Loader.Visibility = Visibility.Visible;
                txtUserName.IsEnabled = false;
                txtPassword.IsEnabled = false;
                btnNext.IsEnabled = false;
                WebHandlerResponse response = await this.ViewModel.ProcessRequest();
                // A null response is treated the same as an unsuccessful one.
                if (response != null && response.Success)
                {
                    // The enrollment flow continues in the main window. EnrollmentComplete mirrors
                    // Success, which is true on this branch.
                    EnrollmentWindows enrollWin = Application.Current.MainWindow as EnrollmentWindows;
                    EnrollmentResponse enrollmentResposne = new EnrollmentResponse()
                    {
                        JsonResponseString = response.Response,
                        Success = response.Success,
                        EnrollmentComplete = response.Success
                    };
                    enrollWin.InvokeCallBackAfterProcess(enrollmentResposne);
                }
                else
                {
                    // The response text is used as a resource key. If the lookup yields blank, a
                    // generic failure message is shown instead.
                    string value = GlobalizationResourceManager.GetValue(response?.Response);

                    lblErrorText.Visibility = Visibility.Visible;
                    lblErrorText.Text = string.IsNullOrWhiteSpace(value) ? "Failed to enroll device, please check logs." : value;

                    // Only the credential boxes are re-enabled. Next stays disabled until the next
                    // validation event sees all four fields filled.
                    txtUserName.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                }
                tm.Enabled = false;
                this.Loader.Visibility = Visibility.Hidden;
            }
            else

            {
                // A field is empty, so nothing is sent and Next is kept disabled.
                btnNext.IsEnabled = false;
            }
        }

        /// <summary>
        /// Swaps which password control is visible and flips the eye icon. Both branches first copy
        /// the masked password into txtpass, so the plain box shows the current value.
        /// </summary>
        private void Eye_Button_Click(object sender, RoutedEventArgs e)
        {
            if (!this.isPasswordVisible)
            {
                txtpass.Text = txtPassword.Password;
                txtpass.Visibility = Visibility.Visible;
                txtPassword.Visibility = Visibility.Hidden;
                this.eye_image.Source = new BitmapImage(new Uri(@"/Resources/Icons/Background/eyeimg-hide.png", UriKind.Relative));
                this.isPasswordVisible = true;
            }
            else
            {
                txtpass.Text = txtPassword.Password;
                txtpass.Visibility = Visibility.Hidden;
                txtPassword.Visibility = Visibility.Visible;
                this.eye_image.Source = new BitmapImage(new Uri(@"/Resources/Icons/Background/eyeimg.png", UriKind.Relative));
                this.isPasswordVisible = false;
            }
        }

        #endregion     

        /// <summary>
        /// This handler and the other focus and key handlers below only rerun validation, so the
        /// border colors and Next track every edit.
        /// </summary>
        private void BtnNext_LostFocus(object sender, RoutedEventArgs e)
        {
            this.ValidateUserInput();
        }

        private void TxtServer_LostFocus(object sender, RoutedEventArgs e)
        {
            this.ValidateUserInput();
        }
        private void TxtGroupId_LostFocus(object sender, RoutedEventArgs e)
        {
            this.ValidateUserInput();
        }

        /// <summary>
        /// Validation runs first, then Return submits as if Next were clicked.
        /// </summary>
        private void TxtUserName_KeyUp(object sender, KeyEventArgs e)
        {
            this.ValidateUserInput();
            if (e.Key == Key.Return)
            {
                this.BtnNext_Click(sender, e);
            }
        }

        private void TxtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            this.ValidateUserInput();
            if (e.Key == Key.Return)
            {
                this.BtnNext_Click(sender, e);
            }
        }

        private void TxtServer_KeyUp(object sender, KeyEventArgs e)
        {
            this.ValidateUserInput();
        }

        private void TxtGroupId_KeyUp(object sender, KeyEventArgs e)
        {
            this.ValidateUserInput();
        }

        /// <summary>
        /// Checks user has entered the username and password
        /// </summary>
        private void ValidateUserInput()
        {
            // Next needs all four fields, but only the user name and password borders are colored:
            // green when filled, light gray when empty. For example, with user name "a", an empty
            // password and both server fields filled, the user name border is green, the password
            // border is gray and Next is disabled.
            if (!string.IsNullOrEmpty(txtUserName.Text)
               && !string.IsNullOrEmpty(txtServer.Text) &&
                !string.IsNullOrEmpty(txtGroupId.Text)            
                   && !string.IsNullOrEmpty(txtPassword.Password))
            {
                txtUserName.BorderBrush = Brushes.Green;
                txtPassword.BorderBrush = Brushes.Green;
                this.btnNext.IsEnabled = true;
            }
            else
            {
                if (string.IsNullOrEmpty(txtUserName.Text)) {
                    txtUserName.BorderBrush = Brushes.LightGray;
                }
                else
                {
                    txtUserName.BorderBrush = Brushes.Green;
                }
                if (string.IsNullOrEmpty(txtPassword.Password))
                {
                    txtPassword.BorderBrush = Brushes.LightGray;
                }
                else
                {
                    txtPassword.BorderBrush= Brushes.Green;
                }
                this.btnNext.IsEnabled = false;
            }
        }

        private void TxtUserName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ValidateUserInput();
        }

        private void TxtUserName_KeyDown(object sender, KeyEventArgs e)
        {
            this.ValidateUserInput();
        }

        private void TxtPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            this.ValidateUserInput();
        }
        private void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            this.ValidateUserInput();
        }

        /// <summary>
        /// Edits made in the plain-text box are copied back into the PasswordBox, because
        /// validation and submit read only txtPassword.Password.
        /// </summary>
        private void TxtPass_KeyUp(object sender, KeyEventArgs e)
        {
            txtPassword.Password = txtpass.Text;
            this.ValidateUserInput();
            if (e.Key == Key.Return)
            {
                this.BtnNext_Click(sender, e);
            }
        }

        private void TxtPass_GotFocus(object sender, RoutedEventArgs e)
        {
            txtPassword.Password = txtpass.Text;
            this.ValidateUserInput();
        }

        private void TxtPass_KeyDown(object sender, KeyEventArgs e)
        {
            txtPassword.Password = txtpass.Text;
            this.ValidateUserInput();
        }

        /// <summary>
        /// Returns to the group identifier page, prefilled with the current server and group id.
        /// The main window's frame performs the navigation.
        /// </summary>
        private void btnback_Click(object sender, RoutedEventArgs e)
        {
            ValidateGroupIdentifier gropUserIDPage = new ValidateGroupIdentifier(txtServer.Text, txtGroupId.Text);
            EnrollmentWindows enrollWin = Application.Current.MainWindow as EnrollmentWindows;
            enrollWin.CurrentPage = gropUserIDPage;
            enrollWin._mainFrame.Navigate(enrollWin.CurrentPage);
        }
    }
}
