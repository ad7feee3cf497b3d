namespace TunnelUI
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Diagnostics;
    using System.Windows.Threading;
    using Properties;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Enrollment.Entity;
    using ViewModel;
    using Pages;
    using VPNCommon;
    using Application = System.Windows.Application;

    /// <summary>
    /// Interaction logic for EnrollmentWindows.xaml
    /// </summary>
    public partial class EnrollmentWindows : Window
    {
        /// <summary>
        /// The current page.
        /// </summary>
        private Page currentPage;

        /// <summary>
        /// Gets Logger
        /// </summary>
        private static VPNCommon.Log4Net Logger { get; set; }

        public delegate void HandleCallBackDelegate(EnrollmentResponse response);
        public static HandleCallBackDelegate AfterProcessHandler { get; set; }

        /// <summary>
        /// Gets or sets the server name.
        /// </summary>
        /// <value>
        /// The server name.
        /// </value>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the Group ID.
        /// </summary>
        /// <value>
        /// The Group ID.
        /// </value>
        public string GroupID { get; set; }

        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>
        /// The response.
        /// </value>
        public string Response { get; set; }

        /// <summary>
        /// Gets or sets the session ID.
        /// </summary>
        /// <value>
        /// The session ID.
        /// </value>
        public string SessionId { get; set; }

        /// <summary>
        /// First constructor of the mainwindow class.
        /// </summary>
        public EnrollmentWindows(string key)
        {
            // Logger is static and replaced on every construction. It is assigned first because
            // the registry fallback below logs through it.
            Logger = VPNCommon.Log4Net.GetLogger();
            // WPF raises OnInitialized inside InitializeComponent, before ViewModel is assigned.
            // The tray menu built there is therefore skipped, and the Loaded handler builds it
            // instead.
            this.InitializeComponent();
            // Stays true when neither registry location can be read.
            bool isTunVpnMode = true;
            try
            {
                // The machine-level tunnel key is read first. Any exception, including a missing
                // key or malformed XML, falls through to the UserProfile subkey.
                isTunVpnMode = VPNCommon.Util.DeserializeXmlFromRegistry<VPNCommon.CustomConfiguration>("SOFTWARE\\EvviNo Tunnel\\Tunnel", "CustomConfiguration", null, typeof(string[]), false, false).IsTunVpnMode;
            }
            catch (Exception)
            {
                try
                {
                    isTunVpnMode = VPNCommon.Util.DeserializeXmlFromRegistry<VPNCommon.CustomConfiguration>("SOFTWARE\\EvviNo Tunnel\\Tunnel\\UserProfile", "CustomConfiguration", null, typeof(string[]), false, false).IsTunVpnMode;
                }
                catch (Exception ex)
                {
                    // Both reads failed, so the default of true is kept.
                    Logger.LogException(ex, "failed to get isTunVpnMode value");
                }
            }
            Logger.InfoLog("isTunVpnMode {0}", isTunVpnMode);
            // ViewModel must exist before the Closing hook is added and before any tray menu
            // build, because InitializeSystemTrayMenu returns early while it is null.
            this.ViewModel = new EnrollmentWindowViewModel(this, isTunVpnMode, key);
            this.currentPage = new Welcome(this);
            this._mainFrame.Navigate(this.currentPage);
            this.Closing += this.ViewModel.OnWindowClosing;
            this.Loaded += this.EnrollmentWindows_Loaded;
        }
        private void EnrollmentWindows_Loaded(object sender, RoutedEventArgs e)
        {
            // The tray icon is made visible only once the window has loaded, so the Enroll/Exit
            // menu attached here is the first complete one.
            TrayIcon.Visible = true;
            this.Show();
            this.UpdateSysTray();
        }

        /// <summary>
        /// Gets or sets the tray icon.
        /// </summary>
        /// <value>
        /// The tray icon.
        /// </value>
        public System.Windows.Forms.NotifyIcon TrayIcon { get; set; }

        /// <summary>
        /// Gets or sets the current page.
        /// </summary>
        /// <value>
        /// The current page.
        /// </value>
        public Page CurrentPage
        {
            get
            {
                return this.currentPage;
            }

            set
            {
                this.currentPage = value;
            }
        }

        /// <summary>
        /// Gets or sets the tray menu.
        /// </summary>
        /// <value>
        /// The tray menu.
        /// </value>
        private System.Windows.Forms.ContextMenu TrayMenu { get; set; }

        /// <summary>
        /// Window ViewModel
        /// </summary>
        private EnrollmentWindowViewModel ViewModel { get; }

        /// <summary>
        /// Method UpdateSysTray.
        /// </summary>
        public void UpdateSysTray()
        {
            this.InitializeSystemTrayMenu();

            this.TrayIcon.ContextMenu = this.TrayMenu;
        }
        #region Call Back Handles

        /// <summary>
        /// Called the call back after process.
        /// </summary>
        /// <param name="response">The response.</param>
        public void InvokeCallBackAfterProcess(EnrollmentResponse response)
        {
            try
            {
                string resultAsStr = string.Empty;
                // A failed response is dropped here without navigating, so the wizard stays on its
                // current page.
                if (response.Success == false)
                {
                    return;
                }

                // CheckForSuccess inspects the JSON body, and a failure there clears Success on
                // the caller's response object and drops the response the same way.
                if (Util.CheckForSuccess(response.JsonResponseString, out resultAsStr) == false)
                {
                    response.Success = false;
                    return;
                }

                // Response keeps the raw JSON of the last accepted step.
                this.Response = response.JsonResponseString;
                if (response.EnrollmentComplete == true)
                {
                    HandleEnrollmentCompletion();
                }
                else
                {
                    // For an unrecognised step type this returns the current page unchanged, and
                    // the frame navigates to it again.
                    Page page = this.GetMappedControl(this.currentPage, response.JsonResponseString);
                    if (page != null)
                    {
                        this._mainFrame.Navigate(page);

                        // The body is parsed again to read NextStep.Type. A missing NextStep or a
                        // non-numeric Type throws, and the catch below logs it.
                        JToken responseJson = JObject.Parse(response.JsonResponseString);
                        int type = int.Parse(responseJson.SelectToken("NextStep").SelectToken("Type").ToString());
                        // Only the auth-and-enroll step starts enrollment automatically.
                        // GetMappedControl always yields an EnrollmentProgress for this type, so
                        // the cast succeeds.
                        if (type == (Int32)(EnrollmentRequestType.HandleAuthAndEnrollAsync))
                        {
                            var tokenUrl = responseJson.SelectToken("TokenUrl").ToString();
                            HandleEnrollmentInProgress(page as EnrollmentProgress, tokenUrl);
                        }
                    }
                }
            }
            catch (NotImplementedException ex)
            {
                Logger.LogException(ex, "InvokeCallBackAfterProcess");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "InvokeCallBackAfterProcess");
            }
        }

        /// <summary>
        /// Called to indicate that the download status.
        /// </summary>
        /// <param name="bResult">The result.</param>
        public void DownloadCompleteHandler(bool bResult, string message)
        {
            try
            {
                Page page = new EnrollmentCompletePage(message, bResult);
                if (page != null)
                {
                    this._mainFrame.Navigate(page);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "DownloadCompleteHandler");
            }
        }
        #endregion

        /// <summary>
        /// Overriding the base class Oninitialize event.
        /// </summary>
        /// <param name="e">Routed EventArgs.</param>
        protected override void OnInitialized(EventArgs e)
        {
            this.TrayIcon = new System.Windows.Forms.NotifyIcon();
            this.TrayIcon.Click += new EventHandler(this.TrayIcon_Click);
            this.TrayIcon.Icon = TunnelUI.Properties.Resources.ws1TunnelGray;
            this.TrayIcon.ContextMenu = this.TrayMenu;

            this.ShowInTaskbar = false;
            this.WindowState = System.Windows.WindowState.Normal;

            base.OnInitialized(e);
            this.UpdateSysTray();
        }

        /// <summary>
        /// Handles the onclosing event of the main window.
        /// </summary>
        /// <param name="e">The Routed event args.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled. Before enrollment the window hides to the tray; after
            // enrollment the whole application shuts down.
            e.Cancel = true;
            this.ShowInTaskbar = false;
            if(ViewModel.GetEnrollmentStatus() == false)
            {
                // This is the only caller that enables the Enroll item, so the user can restart
                // the wizard from the tray after hiding.
                InitializeSystemTrayMenu(true);
                this.Hide();
            }
            else
            {                
                Application.Current.Shutdown();
            }

            // Raises Closing, whose handler tears the view model's IPC client down; the pages'
            // proxy sets it up again on their next call.
            base.OnClosing(e);
        }

        #region ControlEvents

        /// <summary>
        /// This method will call on click event of system tray.
        /// </summary>
        /// <param name="sender">Sender of the object.</param>
        /// <param name="e">Routed Event args.</param>
        private void TrayIcon_Click(object sender, EventArgs e)
        {
            this.ShowInTaskbar = true;
            this.WindowState = System.Windows.WindowState.Normal;
        }

        /// <summary>
        /// Handles after enrollment is completed
        /// </summary>
        private async void HandleEnrollmentCompletion()
        {
            Logger.InfoLog("Enrollment completed!");
            var downloadPage = new DownLoadProfilePage(ViewModel.TunnelIpcClient);
            this._mainFrame.Navigate(downloadPage);
            // Set before the download is awaited. If the window is closed during the download,
            // OnClosing shuts the application down instead of hiding to the tray.
            ViewModel.SetEnrollmentStatus(true);
            // This is an async void method, so an exception from the awaited download is not
            // caught here or by any caller.
            bool downloadStatus = await downloadPage.GetDownloadStatusAsync();
            string completeMsg = string.Empty;
            if (downloadStatus)
            {
                Logger.InfoLog("Download completed!");
                // These are message keys passed on to EnrollmentCompletePage, not display text.
                completeMsg = "TunnelSuccessEnrollmentStatus";
            }
            else
            {
                Logger.ErrorLog("Failed to download configuration");
                completeMsg = "TunnelFailureEnrollmentStatus";
            }
            DownloadCompleteHandler(downloadStatus, completeMsg);
        }

        /// <summary>
        /// Method InitializeSystemTrayMenu.
        /// </summary>
        private void InitializeSystemTrayMenu(bool showEnroll = false)
        {
            try
            {
                // This is null when the method runs from OnInitialized during construction; see
                // the constructor.
                if (this.ViewModel == null)
                {
                    return;
                }

                System.Windows.Forms.MenuItem menuItemEnroll = new System.Windows.Forms.MenuItem
                {
                    Index = 0,
                    Text = TunnelUI.Properties.Resources.EnrollSystemTrayLevel
                };

                // The menu is rebuilt from scratch on every call, so item state never carries
                // over. Each call attaches fresh handlers.
                this.TrayMenu = new System.Windows.Forms.ContextMenu();
                this.TrayMenu.MenuItems.Add(menuItemEnroll);
                menuItemEnroll.Click += this.Enroll_Click;
                // Enabled only when showEnroll is true, so any rebuild without the flag greys
                // Enroll out again.
                menuItemEnroll.Enabled = showEnroll;

                System.Windows.Forms.MenuItem menuItemExit = new System.Windows.Forms.MenuItem
                {
                    Index = 2,
                    Text = TunnelUI.Properties.Resources.SystemTrayExitLabel
                };

                menuItemExit.Click += this.SystemTrayMenuExit_Click;

                this.TrayMenu.MenuItems.Add(menuItemExit);

                this.TrayIcon.ContextMenu = this.TrayMenu;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "InitializeSystemTrayMenu");
            }
        }

        /// <summary>
        /// Method Enroll_Click.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event Arguments.</param>
        private void Enroll_Click(object sender, System.EventArgs e)
        {
            // The page title is compared with the literal "Welcome". Any other page restarts the
            // wizard from a new Welcome page, and the old page's state is discarded.
            if ((this.currentPage != null) && (this.currentPage.Title != "Welcome"))
            {
                this.currentPage = new Welcome(this);
                this._mainFrame.Navigate(this.currentPage);
            }

            this.Show();
            this.ShowInTaskbar = true;
            this.WindowState = System.Windows.WindowState.Normal;
            // Rebuilding without the flag disables Enroll while the wizard is visible.
            this.InitializeSystemTrayMenu();
        }

        /// <summary>
        /// Method SystemTrayMenuExit_Click.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event Arguments.</param>
        private void SystemTrayMenuExit_Click(object sender, System.EventArgs e)
        {
            this.TrayIcon.Visible = false;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Method SystemTrayLogDebugOff_Click.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event Arguments.</param>
        private void SystemTrayLogDebugOff_Click(object sender, System.EventArgs e)
        {
            LOG_LEVEL logLevel = 0;
            // Using the 'Warning' level
            // Not providing an option for 'Error' since there is no significant amount
            // of information at 'Error' level to distinguish it from the 'Debug' level in a 
            // diagnosable fashion
            logLevel = Util.GetLogLevel("Warning");
            if ((this.ViewModel != null) && this.ViewModel.SetLogLevel(logLevel))
            {
                Logger.LogLevel = logLevel;
                this.InitializeSystemTrayMenu();
                this.TrayIcon.ContextMenu = this.TrayMenu;
            }
        }

        /// <summary>
        /// Method SystemTrayLogDebugOn_Click.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event Arguments.</param>
        private void SystemTrayLogDebugOn_Click(object sender, System.EventArgs e)
        {
            LOG_LEVEL logLevel = 0;
            if (this.ViewModel != null)
            {
                logLevel = Util.GetLogLevel("Debug");
                if (this.ViewModel.SetLogLevel(logLevel))
                {
                    Logger.LogLevel = logLevel;
                    this.InitializeSystemTrayMenu();
                    this.TrayIcon.ContextMenu = this.TrayMenu;
                }
            }
        }

        private async void HandleEnrollmentInProgress(EnrollmentProgress pg, string tokenUrl)
        {           
            var result = await pg.EnrollAsync();
            // EnrollmentComplete mirrors Success, so a successful result goes straight into the
            // completion and download path of InvokeCallBackAfterProcess.
            EnrollmentResponse response = new EnrollmentResponse
            {
                JsonResponseString = result.Response,
                Success = result.Success,
                EnrollmentComplete = result.Success
            };
            if (response.Success == true)
            {
                InvokeCallBackAfterProcess(response);
            }
            else
            {
                string completeMsg = "TunnelFailureEnrollmentStatus";
                EnrollmentCompletePage endPage = new EnrollmentCompletePage(completeMsg, response.Success);
                this._mainFrame.Navigate(endPage);
            }
        }
        #endregion

        /// <summary>
        /// Get Control from stack or create new instance of control.
        /// </summary>
        /// <param name="controlType">Type of the Control</param>
        /// <param name="args">Arguments to Control while instantiating</param>
        /// <returns>Returns new instance of page</returns>
        private Page GetControlFromStackOrCreateNewInstanceOfControl(Type controlType, object[] args)
        {
            // With null args the parameterless constructor is used. Otherwise args must match a
            // constructor of controlType by count and order, or Activator throws
            // MissingMethodException.
            return args != null
                ? (Page)System.Activator.CreateInstance(controlType, args)
                : (Page)System.Activator.CreateInstance(controlType);
        }

        /// <summary>
        /// Identifies the control based on the Response json and returns the reference
        /// </summary>
        /// <param name="response">Json response in string format</param>
        /// <returns>Page</returns>
        private Page GetMappedControl(Page currentControl, string jsonResponse)
        {
            Page page = null;
            Type type = null;
            object[] args = null;
            JToken JsonResponse = JObject.Parse(jsonResponse);
            string InlineHtml = string.Empty;
            // NextStep.Type selects the page. Each args array below must follow the order of the
            // target page's constructor parameters.
            var requestType = (EnrollmentRequestType)int.Parse(JsonResponse.SelectToken("NextStep").SelectToken("Type").ToString());
            switch (requestType)
            {
                case EnrollmentRequestType.WizardCompleteText:
                    // One null argument: the page's only constructor takes an optional server URL.
                    args = new object[1];
                    type = typeof(EmailEnrollmentPage);
                    break;
                case EnrollmentRequestType.ExternalBrowser:
                case EnrollmentRequestType.EmbeddedBrowser:
                    {
                        args = new object[3];
                        type = typeof(SamlAuthPage);
                        // Missing RedirectUrl, ServerUrl or GroupId tokens throw here, and the
                        // caller's catch logs the failure.
                        args[0] = JsonResponse.SelectToken("RedirectUrl").ToString();
                        args[1] = JsonResponse.SelectToken("ServerUrl").ToString();
                        args[2] = JsonResponse.SelectToken("GroupId").ToString();
                    }
                    break;
                case EnrollmentRequestType.ServerUrl:
                    {
                        args = new object[2];
                        type = typeof(ValidateGroupIdentifier);
                        args[0] = JsonResponse.SelectToken("ServerUrl").ToString();
                        args[1] = JsonResponse.SelectToken("GroupId").ToString();
                    }
                    break;
                case EnrollmentRequestType.Credential:
                    {
                        args = new object[3];
                        type = typeof(LoginCredentialPage);
                        args[0] = ViewModel.TunnelIpcClient;
                        args[1] = JsonResponse.SelectToken("ServerUrl").ToString();
                        args[2] = JsonResponse.SelectToken("GroupId").ToString();
                    }
                    break;
                case EnrollmentRequestType.HandleAuthAndEnrollAsync:
                    {
                        args = new object[4];
                        args[0] = ViewModel.TunnelIpcClient;
                        args[1] = JsonResponse.SelectToken("TokenUrl").ToString();
                        args[2] = JsonResponse.SelectToken("ServerUrl").ToString();
                        args[3] = JsonResponse.SelectToken("GroupId").ToString();
                        type = typeof(EnrollmentProgress);
                    }
                    break;
                default:
                    // An unmapped step keeps the current page and does not update currentPage.
                    return currentControl;

            }

            // A step mapping to the page type already shown reuses that instance. Values from the
            // new response are then not passed to it, and currentPage changes only when a new page
            // is created.
            if ((currentControl != null) && (type == currentControl.GetType()))
            {
                page = currentControl;
            }
            else
            {
                page = this.GetControlFromStackOrCreateNewInstanceOfControl(type, args);
                this.currentPage = page;
            }

            return page;
        }
    }
}
