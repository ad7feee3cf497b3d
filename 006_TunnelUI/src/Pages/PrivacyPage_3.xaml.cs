/*
 * Final privacy step before enrollment. Both "Not now" and "Agree" restore the default background
 * image and navigate to a fresh `EmailEnrollmentPage` with no server URL. It can also show the
 * data use policy in a modal window and open hyperlinks in a separate Windows Forms browser form.
 * Failures in either popup are logged and not rethrown.
 */
using Grpc.Core;
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using TunnelUI.Resources;
using TunnelUI.View;
using VPNCommon;
namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for PrivacyPage_3.xaml
    /// </summary>
    public partial class PrivacyPage_3 : Page
    {
        public EnrollmentWindows enrollmentWindows { get; set; }
        public PrivacyPage_3(EnrollmentWindows enrollmentWindows)
        {
            InitializeComponent();
            // Any UI culture other than en-US shrinks the Feedback text to 16, so longer
            // translated text can fit.
            if (CultureInfo.CurrentUICulture.Name.ToUpper() != "EN-US")
            {
                Feedback.FontSize = 16;
            }
            this.enrollmentWindows = enrollmentWindows;
        }        
        /// <summary>
        /// Behaves the same as Agree: the choice is not recorded here, and both paths lead to the
        /// email page.
        /// </summary>
        private void ButtonNotNow_Click(object sender, RoutedEventArgs e)
        {
            enrollmentWindows.BackgroundImg.Source = new BitmapImage(new Uri("/Resources/Icons/Background/backgroundImg.png", UriKind.Relative));
            var emailEnrollmentPage = new EmailEnrollmentPage();
            NavigationService.Navigate(emailEnrollmentPage);
        }


        private void ButtonAgree_Click(object sender, RoutedEventArgs e)
        {
            enrollmentWindows.BackgroundImg.Source = new BitmapImage(new Uri("/Resources/Icons/Background/backgroundImg.png", UriKind.Relative));
            var emailEnrollmentPage = new EmailEnrollmentPage();
            NavigationService.Navigate(emailEnrollmentPage);
        }
        private void DataUsePolicyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window win = Window.GetWindow(this);
                // The policy window is owned by the page's own window and centered on it.
                // `ShowDialog` blocks until it is closed.
                Window window = new Window()
                {
                    Title = TunnelUI.Resources.ResourceManager.GlobalizationResourceManager.GetValue("DataUsePolicy"),
                    Content = new DataUsagePolicyPage(),
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.CanMinimize,
                    WindowStyle = WindowStyle.SingleBorderWindow,
                    Owner = win,
                    Background = System.Windows.Media.Brushes.White,
                };
                window.ShowDialog();
            }
            catch (System.Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("Failed to open DataUsagePolicyPage popup. Exception:{0}", ex);
            }
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The link opens in a Windows Forms form that holds a `WebBrowser` control found
                // by the name "webBrowser". If no control has that name, the as-cast gives null
                // and the next line throws into the catch.
                BrowserWindowForm wndForm = new BrowserWindowForm();
                System.Windows.Forms.WebBrowser webBrowser = wndForm.Controls["webBrowser"] as System.Windows.Forms.WebBrowser;
                webBrowser.ScriptErrorsSuppressed = true;
                wndForm.Show();
                wndForm.Text = "Privacy Page";
                webBrowser.Navigate(e.Uri.AbsoluteUri);
                // Marking the event handled stops WPF from also trying to follow the link. The
                // catch block does the same, so a failed open never reaches default handling.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log4Net.GetLogger().ErrorLog("Not able to redirect to {0} Exception:{1}", e.Uri?.AbsoluteUri, ex);
                e.Handled = true;
            }
        }
    }
}
