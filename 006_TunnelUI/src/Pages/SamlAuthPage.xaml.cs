using Enrollment.Entity;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Timers;
using VPNCommon;
using Application = System.Windows.Application;

namespace TunnelUI.Pages
{
    /// <summary>
    /// Interaction logic for SamlAuthPage.xaml
    /// </summary>
    public partial class SamlAuthPage : Page
    {
        private string serverUrl;
        private string redirectUrl;
        private string groupId;
        System.Timers.Timer tm = new System.Timers.Timer(1000);
        #region PRIVATE PROPERTIES

        private static Log4Net Logger { get; set; }

        #endregion PRIVATE PROPERTIES

        #region CONSTRUCTION
        public SamlAuthPage(string redirectUrl, string serverUrl, string groupId)
        {
            Logger = Log4Net.GetLogger();
            this.InitializeComponent();
            this.ShowsNavigationUI = false;
            this.redirectUrl = redirectUrl;
            this.serverUrl = serverUrl;
            this.groupId=groupId;
            // Kept hidden until MyBrowser_Loaded makes it visible.
            myBrowser.Visibility = Visibility.Hidden;

            // With no redirect URL the browser loads about:blank, so it always receives a valid
            // target.
            this.myBrowser.Navigate(!string.IsNullOrEmpty(redirectUrl) ? redirectUrl : "about:blank");
        }
        #endregion CONSTRUCTION


        #region PRIVATE METHODS

        /// <summary>
        /// This function handle the Navigation event of WebBrowser
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // IndexOf returning 0 is a prefix match on the callback scheme. That URI is acted on
            // in MyBrowser_Navigating, so here the handler just returns.
            if (e.Uri.AbsoluteUri.IndexOf("awbfs://samlauthentication/?userid") == 0)
            {
                return;
            }
            if (myBrowser.Source.ToString().Contains(serverUrl) == true)
            {
                if (myBrowser.Source.ToString().Contains(serverUrl) == true)
                {
                }
                return;
            }
        }

        private void MyBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // get the ActiveX property from the web browser (._axIWebBrowser2)
            var fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);
            // Reaches the private ActiveX field by reflection; if the field or its value is
            // missing, silencing is skipped. Setting the IWebBrowser2 Silent property to true
            // suppresses the browser's dialog boxes, such as script error prompts.
            if (fiComWebBrowser != null)
            {
                var objComWebBrowser = fiComWebBrowser.GetValue(myBrowser);
                if (objComWebBrowser != null)
                {
                    // set the Silent property to true
                    objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { true });
                }
            }

            // The same prefix test as in MyBrowser_Navigated picks out the SAML callback before
            // the browser tries to load it.
            string surl = e.Uri.AbsoluteUri;
            if (surl.IndexOf("awbfs://samlauthentication/?userid") == 0)
            {
            
                    EnrollmentWindows enrollWin = Application.Current.MainWindow as EnrollmentWindows;
                    // The request holds the type EnrollSamlUser, the whole callback URI including
                    // its query string, serverUrl and groupId. It is serialized as indented JSON.
                    string json = JsonConvert.SerializeObject(
                new WebHandlerRequest<WebHandlerRequestType<EnrollmentRequestType>, string, string, string>(
                    new WebHandlerRequestType<EnrollmentRequestType>(EnrollmentRequestType.EnrollSamlUser), surl, serverUrl, groupId),
                Formatting.Indented);
                    // Only Success is set here; EnrollmentComplete is left at its default, unlike
                    // on the credential page.
                    EnrollmentResponse enrollmentResposne = new EnrollmentResponse()
                    {
                        JsonResponseString = json,
                        Success = true
                    };
                    enrollWin.InvokeCallBackAfterProcess(enrollmentResposne);


            }
        }

        /// <summary>
        /// Reveals the browser that the constructor hid.
        /// </summary>
        private void MyBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            myBrowser.Visibility = Visibility.Visible;
        }

        #endregion
    }
}
