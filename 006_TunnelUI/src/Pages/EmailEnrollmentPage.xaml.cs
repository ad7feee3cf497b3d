/*
 * Collects an email address or server URL and sends it to the enrollment view model, then hands a
 * successful reply to the main enrollment window. `ValidateUserInput` keeps the Next button
 * enabled only while the box holds non-blank text, and the focus and key handlers re-run it. A
 * click or Enter disables the inputs and shows the loader for the duration of the awaited request.
 * On failure the page shows an error message and re-enables the inputs so the user can retry.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TunnelUI.Resources;
using TunnelUI.ViewModel;
using AgentEnrollment;
using VPNCommon;
using Application = System.Windows.Application;
namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for EmailEnrollmentPage.xaml
    /// </summary>
    public partial class EmailEnrollmentPage : Page
    {
        private Timer tm = new Timer(100);
        private static Log4Net Logger { get; set; }
        private EmailEnrollmentPageViewModel ViewModel { get; }
        /// <summary>
        /// The optional `serverUrl` pre-fills the box, for example when returning from the group
        /// identifier page. Validation runs at once so a pre-filled value already enables Next.
        /// </summary>
        public EmailEnrollmentPage(string serverUrl = null)
        {
            Logger = Log4Net.GetLogger();
            InitializeComponent();
            this.ShowsNavigationUI = false;
            ViewModel = new EmailEnrollmentPageViewModel(this);
            btnNext.Visibility = Visibility.Visible;
            btnNext.IsEnabled = false;
            emailtextbox.Text = serverUrl;   
            ValidateUserInput();
        }

        private async void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            // This check does not trim, while `ValidateUserInput` does.
            if (!string.IsNullOrEmpty(emailtextbox.Text))
            {
                Keyboard.ClearFocus();
                // Inputs stay disabled until the awaited request finishes, which keeps a second
                // click or Enter from starting another request.
                this.btnNext.IsEnabled = false;
                ViewModel.EmailOrServer = emailtextbox.Text;
                Loader.Visibility = Visibility.Visible;
                emailtextbox.IsEnabled = false;
                var result = await ViewModel.ProcessRequest();
                if (result.Success)
                {
                    // The reply is wrapped in an `EnrollmentResponse` and passed to the main
                    // window, which takes over the rest of enrollment.
                    var window = (Application.Current.MainWindow as EnrollmentWindows);
                    var enrollmentResponse = new Enrollment.Entity.EnrollmentResponse
                    {
                        JsonResponseString = result.Response,
                        Success = result.Success
                    };
                    window.InvokeCallBackAfterProcess(enrollmentResponse);
                    tm.Enabled = false;
                    Loader.Visibility = Visibility.Hidden;
                }
                else
                {
                    /// Invalid server URL or Email. 
                    lblErrorText.Text = string.IsNullOrWhiteSpace(result.Response) ?  TunnelUI.Resources.ResourceManager.GlobalizationResourceManager.GetValue("UnableToResolveServer") :  result.Response;
                    lblErrorText.Visibility = Visibility.Visible;
                    tm.Enabled = false;
                    Loader.Visibility = Visibility.Hidden;
                    btnNext.IsEnabled = true;
                    emailtextbox.IsEnabled = true;
                }
            }
            else
            {
                btnNext.IsEnabled = false;
            }
        }
        private void Emailtextbox_GotFocus(object sender, RoutedEventArgs e)
        {
            ValidateUserInput();
        }

        private void Emailtextbox_KeyDown(object sender, KeyEventArgs e)
        {
            var emailText = this.emailtextbox.Text; 
            // Text is trimmed before the check, so pressing Enter in an all-space box does nothing
            // here.
            if ((e.Key == Key.Return) && !string.IsNullOrEmpty(emailText.Trim()))
            {
                btnNext.Visibility = Visibility.Visible;
            }
        }

        private void Emailtextbox_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyUp sees the text after the keystroke is applied, so validation reflects the
            // current input before Enter triggers the same path as clicking Next.
            ValidateUserInput();
            if ((e.Key == Key.Return))
            {
                ButtonNext_Click(sender, e);
            }
        }

        private void BtnNext_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateUserInput();
        }
        private void Emailtextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            ValidateUserInput();
        }
        /// <summary>
        /// A green border with Next enabled marks non-blank input. A light gray border with Next
        /// disabled marks empty or whitespace-only input.
        /// </summary>
        private void ValidateUserInput()
        {
            if (!string.IsNullOrEmpty(emailtextbox.Text.Trim()))
            {
                emailtextbox.BorderBrush = Brushes.Green;
                this.btnNext.IsEnabled = true;
            }
            else
            {
                emailtextbox.BorderBrush = Brushes.LightGray;
                this.btnNext.IsEnabled = false;
            }
        }
    }
}
