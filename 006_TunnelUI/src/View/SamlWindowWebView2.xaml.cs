/*
 * Hosts a WebView2 browser for SAML sign-in during a tunnel connection. A caller polls
 * CheckSAMLRedirectRequest, which reads the redirect flag and URL over IPC. When they call for it,
 * it shows the container window and this window on the UI thread and navigates to the URL, and it
 * closes the window again once the connection is connected or disconnected. Each web request to
 * the tunnel server that carries a body has that body read, and a body containing SAMLResponse is
 * forwarded to the server over IPC. Closing only hides the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Forms;
using IPCInterface;


namespace TunnelUI.View
{
    /// <summary>
    /// Interaction logic for SamlWindowWebView2.xaml
    /// </summary>
    public partial class SamlWindowWebView2 : Window
    {
        /// <summary>
        /// Set in ReloadSAMLWindow and cleared in OnWindowClosing; while it is true, a non-empty
        /// URL alone does not reopen the window, only the redirect flag does.
        /// </summary>
        private bool isSAMLWindowLaunched; //Flag to indicates whether the SAML webview is being opened and shown to the user

        public SamlWindowWebView2(IIPCController tunnelIpcClient, NotifyIcon trayIcon, EvviNoTunnelUI.View.TunnelUIContainerWindow tunnel, TunnelUI.Model.BradaDorModel tunnelmodel, bool isTunVpnMode)
        {
            InitializeComponent();

            // Outside TUN VPN mode the WebView2 loader is looked up in the application directory;
            // this has to happen before InitializeAsync creates the environment.
            if (!isTunVpnMode)
            {
               var loaderPath = AppDomain.CurrentDomain.BaseDirectory;
               CoreWebView2Environment.SetLoaderDllFolderPath(loaderPath);
            }

            // Not awaited: InitializeAsync runs up to its first await, and the constructor carries
            // on while the browser environment is created.
            InitializeAsync();
            TunnelIpcClient = tunnelIpcClient;
            TunnelWindow = tunnel;
            TunnelModel = tunnelmodel;
            Logger = VPNCommon.Log4Net.GetLogger();
            this.TrayIcon = trayIcon;
            this.Title = "EvviNo Tunnel";

            Closing += OnWindowClosing;

        }

        private static VPNCommon.Log4Net Logger { get; set; }
        private IIPCController TunnelIpcClient { get; set; }
        private EvviNoTunnelUI.View.TunnelUIContainerWindow TunnelWindow { get; }
        public TunnelUI.Model.BradaDorModel TunnelModel { get; set; }
        public NotifyIcon TrayIcon { get; set; }
        
        public void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (TunnelModel.TunnelConnectionStatus == VPNCommon.VPN_STATE.VPN_CONNECTING)
                {
                   //Notify use if use closes the SAML window without completing authentication
                   TunnelIpcClient.OnSamlUIError();
                }
                isSAMLWindowLaunched = false;
                // Close calls from LaunchAndReloadSAMLWindow also arrive here, so the window is
                // hidden for reuse rather than destroyed, and the cleared flag lets the next
                // redirect show it again.
                e.Cancel = true;
                this.Hide();
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("OnWindowClosing: {0}", ex);
            }
        }

        public void CheckSAMLRedirectRequest()
        {
            LaunchAndReloadSAMLWindow();
        }

        private void LaunchAndReloadSAMLWindow()
        {
          try 
          {
            // For example, with the flag false, a non-empty URL, status VPN_CONNECTING and no
            // window shown, the window opens; a second poll with the same values does nothing
            // because isSAMLWindowLaunched is now true. The flag forces a reload even with an
            // empty URL, which then navigates to about:blank.
            bool redirect = TunnelIpcClient.GetSAMLRedirectURLFlag();
            string redirectURL = TunnelIpcClient.GetSAMLRedirectURL();

            //Launch or Reload SAML window within dispatch so that operation is done in context of SAML Window
            if (redirect == true || ((!string.IsNullOrWhiteSpace(redirectURL)) && (TunnelModel.TunnelConnectionStatus == VPNCommon.VPN_STATE.VPN_CONNECTING) && (isSAMLWindowLaunched == false)))
            {
                  // The IPC flag and URL are reset before reloading so the next poll does not
                  // trigger again.
                  TunnelIpcClient.ResetSAMLRedirectURLandURLFlag();
                  ReloadSAMLWindow(redirectURL);
            }

            //Close the SAML window if the Tunnel connection is disconnected(for reason other than user closing the window)
            if (isSAMLWindowLaunched == true &&
             (TunnelModel.TunnelConnectionStatus == VPNCommon.VPN_STATE.VPN_DISCONNECTED || TunnelModel.TunnelConnectionStatus == VPNCommon.VPN_STATE.VPN_CONNECTED))
            {
                // Dispatcher.Invoke runs the close on the window's thread and blocks the caller
                // until it finishes; a disconnect also closes the container window.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (TunnelModel.TunnelConnectionStatus == VPNCommon.VPN_STATE.VPN_DISCONNECTED && TunnelWindow != null)
                    {
                        TunnelWindow.Close();
                    }
                    this.Close();
                }));
            }
         }
         catch (Exception ex)
            {
              Logger.ErrorLog("Error invoking the API: {0}", ex);
            }
        }


        private void ReadAssertionAndSendMFADataToServer(string doc)
        {
            try
            {
                if (doc != null)
                {
                    if (doc.Contains("SAMLResponse"))
                    {
                        //Send the assertion response back to server instead of local service via platform api
                        TunnelIpcClient.SendMFADatatoServer(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("ReadAssertionAndSendMFADataToServer: {0}", ex);
            }
            finally
            {
              // Stops the browser's current navigation after every inspected request, whether or
              // not an assertion was found.
              if (webView != null)
              {
                webView.Stop();
              }
            }
        }

        private void ReloadSAMLWindow(string redirectURL)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                    if (TunnelWindow != null)
                    {
                        TunnelWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        TunnelWindow.Show();
                        TunnelWindow.ShowInTaskbar = true;
                        TunnelWindow.WindowState = WindowState.Normal;
                    }

                    this.Activate();
                    this.Owner = System.Windows.Application.Current.MainWindow;
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.Show();
                    this.WindowState = WindowState.Normal;
                    // Switching Topmost on and then off brings the window above others without
                    // leaving it pinned on top.
                    this.Topmost = true;  // important
                    this.Topmost = false; // important
                    this.Focus();         // important
                    this.ShowInTaskbar = false;

                    isSAMLWindowLaunched = true;
                    webView.Source = new System.Uri(!string.IsNullOrEmpty(redirectURL) ? redirectURL : "about:blank");
            }));
        }

        private async Task InitializeAsync()
        {
            try
            {
                var options = new CoreWebView2EnvironmentOptions();
                // Single sign-on may use the OS primary account, and the user data folder is
                // TunnelUI under the temp directory; a failure is only logged, leaving
                // CoreWebView2 uninitialized.
                options.AllowSingleSignOnUsingOSPrimaryAccount = true;

                var environment = await CoreWebView2Environment.CreateAsync(null, System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TunnelUI"), options);
                await webView.EnsureCoreWebView2Async(environment);

                var wildcardFilter = "*";


                // The wildcard filter with all resource contexts sends every request through
                // CoreWebView2_WebResourceRequested.
                webView.CoreWebView2.AddWebResourceRequestedFilter(wildcardFilter, CoreWebView2WebResourceContext.All);
                webView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "InitializeAsync");
            }
        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            try
            {
                string doc = null;
                // Content is the request body and is null for requests without one, so only
                // requests with a body whose URI contains the tunnel server URL are read in full
                // as UTF-8; a form POST to that server carrying SAMLResponse is then forwarded.
                var stream = e.Request.Content;

                var tunnelServerurl = this.TunnelIpcClient.GetTunnelServerUrl();
                if (stream != null && e.Request.Uri.Contains(tunnelServerurl))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        memoryStream.Position = 0;
                        doc = Encoding.UTF8.GetString(memoryStream.ToArray());
                    }
                    ReadAssertionAndSendMFADataToServer(doc);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("CoreWebView2_WebResourceRequested: {0}", ex);
            }
        }
    }
}
