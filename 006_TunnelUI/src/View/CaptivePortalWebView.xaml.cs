/*
 * Shows a reusable WebView2 window that loads a connectivity probe URL so a captive portal can
 * present its sign-in page, and asks the tunnel service over IPC to bypass each host the portal
 * contacts. LaunchCaptivePortalWindow opens or hides the window as detection changes, with
 * isCaptiveWindowLaunched preventing a second launch. WebView2 is set up asynchronously on Loaded;
 * a launch that arrives first leaves the probe URL in pendingProbeUrl for InitializeWindowsAsync.
 * Closing is cancelled so the window is only hidden, and GetRedirectChainAsync separately follows
 * a URL's HTTP redirects, bypassing each host on the way.
 */
using System;
using System.Windows;
using System.IO;
using VPNCommon;
using Application = System.Windows.Application;
using Microsoft.Web.WebView2.Core;
using System.Net.Http;
using IPCInterface;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TunnelUI.View
{
    /// <summary>
    /// Interaction logic for CaptivePortalWebView.xaml
    /// </summary>
    public partial class CaptivePortalWebView : Window
    {
        /// <summary>
        /// Static, but reassigned by each constructor call.
        /// </summary>
        private static Log4Net Logger { get; set; }
        private IIPCController TunnelIpcClient { get; set; }

        private const string BlankPageUrl = "about:blank";
        /// <summary>
        /// True from the moment the window is shown for a detected portal until it is hidden; it
        /// blocks repeat launches and GetRedirectChainAsync.
        /// </summary>
        private bool isCaptiveWindowLaunched = false;
        /// <summary>
        /// Set only while OnWindowClosing runs, so ReloadCaptivePortalWindow won't show the window
        /// again during that handler.
        /// </summary>
        private bool isWindowClosing = false;
        /// <summary>
        /// Probe URL requested before WebView2 finished initializing; navigated once it has.
        /// </summary>
        private string pendingProbeUrl = null;
        /// <summary>
        /// Hosts already sent for bypass, compared without case; cleared when the window is closed
        /// or dismissed.
        /// </summary>
        private HashSet<string> redirectUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public CaptivePortalWebView(IIPCController tunnelIpcClient)
        {
            Logger = VPNCommon.Log4Net.GetLogger();
            InitializeComponent();
            // WebView2 need this to used wv2loader.dll from executing directory
            CoreWebView2Environment.SetLoaderDllFolderPath(AppDomain.CurrentDomain.BaseDirectory);
            TunnelIpcClient = tunnelIpcClient;
            Title = "EvviNo Tunnel Captive Portal Detected";
            // Closing is intercepted so the window is hidden rather than destroyed; see
            // OnWindowClosing.
            this.Closing += new CancelEventHandler(OnWindowClosing);
        }

        public void LaunchCaptivePortalWindow(bool captivePortalDetected)
        {
            try
            {
                // Already launched and still detected does nothing, so repeated detections don't
                // reload the page.
                if (captivePortalDetected && !isCaptiveWindowLaunched)
                {
                    Logger.DebugLog("Captive portal detected, launching captive portal window.");
                    ReloadCaptivePortalWindow();
                }

                if (isCaptiveWindowLaunched && !captivePortalDetected)
                {
                    Logger.InfoLog("No captive portal detected, hiding captive portal window if open.");
                    // The state change, navigation and Hide run through the dispatcher so they
                    // happen on the window's thread whatever thread calls this.
                    this.Dispatcher.Invoke(() =>
                    {
                        isCaptiveWindowLaunched = false;
                        // Loading the blank page unloads the portal before the window is hidden.
                        NavigateToBlankPageIfPossible();
                        this.Hide();
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("Error invoking LaunchCaptivePortalWindow: {0}", ex);
            }
        }

        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            try
            {
                isWindowClosing = true;
                isCaptiveWindowLaunched = false;
                redirectUrls.Clear();
                // Cancelling keeps the window and its WebView2 alive for a later launch.
                e.Cancel = true;
                NavigateToBlankPageIfPossible();
                Hide();
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("OnWindowClosing: {0}", ex);
            }
            finally
            {
                isWindowClosing = false;
            }
        }

        /// <summary>
        /// Reports whether the WebView has sent any host for bypass since the set was last cleared;
        /// hosts reached by GetRedirectChainAsync are not recorded here.
        /// </summary>
        public bool AnyRedirectUrlsCollected()
        {
            return redirectUrls.Any();
        }

        public void CloseCaptivePortalWindow()
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    isCaptiveWindowLaunched = false;
                    redirectUrls.Clear();
                    NavigateToBlankPageIfPossible();
                    Hide();
                });
            }
            catch(Exception ex)
            {
                Logger.ErrorLog("Error closing captive portal window: {0}", ex);
            }
        }

        public async Task GetRedirectChainAsync(string url)
        {
            try
            {                
                // Skipped while the window is showing, since the WebView then reports the portal's
                // hosts itself.
                if (isCaptiveWindowLaunched)
                {
                    return;
                }
                // Automatic redirects are off so each hop's host can be bypassed before that hop
                // is requested.
                using (var handler = new HttpClientHandler { AllowAutoRedirect = false })
                using (var client = new HttpClient(handler))
                {
                    string currentUrl = url;
                    int maxRedirection = 20;
                    int redirectionCounter = 0;
                    // The counter is tested before it is incremented, so at most 20 requests are
                    // sent: values 0 to 19 pass and 20 ends the loop.
                    while (redirectionCounter++ < maxRedirection)
                    {
                        var uri = new Uri(currentUrl);
                        // Bypass is requested before the GET so that this host can be reached.
                        TunnelIpcClient.BypassCaptivePortalUrl(uri.Host);
                        var request = new HttpRequestMessage(HttpMethod.Get, currentUrl);
                        var response = await client.SendAsync(request);
                        Logger.InfoLog("GetRedirectChainAsync: {0}", currentUrl);
                        Logger.InfoLog("GetRedirectChainAsync StatusCode: {0}", response.StatusCode);

                        if ((response.StatusCode == HttpStatusCode.MovedPermanently ||
                            response.StatusCode == HttpStatusCode.Found ||
                            response.StatusCode == HttpStatusCode.SeeOther ||
                            response.StatusCode == HttpStatusCode.TemporaryRedirect) &&
                            response.Headers.Location != null)
                        {
                            currentUrl = response.Headers.Location.IsAbsoluteUri
                                ? response.Headers.Location.ToString()
                                : new Uri(new Uri(currentUrl), response.Headers.Location).ToString();

                            continue;
                        }
                        // Any other status, or a redirect without a Location header, ends the
                        // chain. Nothing is returned; the bypass calls are the whole effect.
                        break;
                    }
                    
                    return;

                }
            }
            catch(Exception ex)
            {
                Logger.ErrorLog("GetRedirectChainAsync: {0}", ex);
            }
        }


        private async Task InitializeWindowsAsync()
        {

            try
            {
                Logger.InfoLog("Captive Webview initialized started");
                var options = new CoreWebView2EnvironmentOptions
                {
                    AllowSingleSignOnUsingOSPrimaryAccount = true,
                };

                // Browsing data is kept under LocalApplicationData\TunnelUI; the null browser
                // folder lets WebView2 use the installed runtime.
                var env = await CoreWebView2Environment.CreateAsync(
                    null,
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TunnelUI"),
                     options);
                await webView.EnsureCoreWebView2Async(env);
                await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.enable", "{}");

                // Cookies and cache storage are cleared at each initialization so sign-in state
                // from an earlier portal session is not reused.
                await webView.CoreWebView2.Profile.ClearBrowsingDataAsync(
                    CoreWebView2BrowsingDataKinds.CacheStorage |
                    CoreWebView2BrowsingDataKinds.Cookies);

                string filterAllUrls = "*"; // This filter captures all URLs
                // The "*" filter with the All context makes every request of every kind raise
                // WebResourceRequested.
                webView.CoreWebView2.AddWebResourceRequestedFilter(filterAllUrls, CoreWebView2WebResourceContext.All);
                webView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                Logger.InfoLog("Captive Webview initialized {0}", webView.CoreWebView2 == null);
                // A probe URL queued before the core existed is loaded only if the window is still
                // launched; the pending URL is dropped either way.
                if (pendingProbeUrl != null && isCaptiveWindowLaunched)
                {
                    NavigateWithNoCache(pendingProbeUrl);
                }
                pendingProbeUrl = null;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, "InitializeAsync");
            }
        }

        /// <summary>
        /// Uses webView.CoreWebView2, which is null until InitializeWindowsAsync completes. An
        /// earlier call leaves the navigation to InitializeWindowsAsync.
        /// </summary>
        private void ReloadCaptivePortalWindow()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (isWindowClosing)
                {
                    Logger.DebugLog("ReloadCaptivePortalWindow skipped because window is closing.");
                    return;
                }

                string url = "http://www.msftconnecttest.com/connecttest.txt";
                if(Application.Current != null)
                {
                    // The window is owned by the application's main window when one exists.
                    this.Owner = Application.Current.MainWindow;
                }
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.WindowState = WindowState.Normal;
                this.ShowInTaskbar = false;
                this.Show();
                this.Activate();
                // Setting and clearing Topmost raises the window above others without leaving it
                // pinned on top.
                this.Topmost = true;
                this.Topmost = false;
                this.Focus();
                // Before initialization the URL is queued and the flag still set, and
                // InitializeWindowsAsync performs the navigation later.
                if (webView.CoreWebView2 == null)
                {
                    pendingProbeUrl = url;
                    isCaptiveWindowLaunched = true;
                    return;
                }
                NavigateWithNoCache(url);
                isCaptiveWindowLaunched = true;
            });
        }

        private void NavigateWithNoCache(string url)
        {
            // The no-cache headers send the probe to the network so a portal can intercept it,
            // instead of a cached response being shown.
            var request = webView.CoreWebView2.Environment.CreateWebResourceRequest(
                url,
                "GET",
                null,
                "Cache-Control: no-cache\r\nPragma: no-cache\r\n"
            );
            webView.CoreWebView2.NavigateWithWebResourceRequest(request);
        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            try
            {
                string url = e.Request.Uri;
                // new Uri throws on a relative or malformed request URI, and the catch then skips
                // that request.
                var uri = new Uri(url);
                string host = uri.Host;

                // Skip empty/dedupe hosts to avoid repeatedly sending bypass requests.
                if (!string.IsNullOrEmpty(host) && redirectUrls.Add(host))
                {
                    Logger.DebugLog("Webrequested Captive Webview URL redirected to: {0}", url);
                    TunnelIpcClient.BypassCaptivePortalUrl(host);
                }
            }
            catch (Exception ex)
            {
                // Failures here go to the console, not the log.
                Console.WriteLine("Error capturing request: " + ex.Message);
            }
        }

        /// <summary>
        /// WebView2 setup starts only when the window's Loaded event fires, so launches before that
        /// rely on pendingProbeUrl.
        /// </summary>
        private async void CaptiveWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await InitializeWindowsAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Window_Loaded");
            }
        }

        private void NavigateToBlankPageIfPossible()
        {
            try
            {
                // Before WebView2 is ready there is no page to unload, so nothing happens.
                if (webView == null || webView.CoreWebView2 == null)
                {
                    return;
                }

                webView.CoreWebView2.Navigate(BlankPageUrl);
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("NavigateToBlankPageIfPossible: {0}", ex);
            }
        }

    }
}
