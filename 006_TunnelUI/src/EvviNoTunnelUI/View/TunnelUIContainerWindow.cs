/*
 * Hosts the client's main window, which lives mostly in the system tray: closing only hides it,
 * and a WinForms NotifyIcon with a context menu offers status, debug logging, kernel trace, tunnel
 * on/off and Exit. The constructor reads the tunnel mode from the registry, builds the view model
 * around the tray icon, wires window events and shows the activity page; the icon itself is
 * created earlier, in OnInitialized. Sidebar selections move ContentFrame to pages built from the
 * view model. UpdateSysTray rebuilds the tray menu and adds or removes the Access entry based on
 * model flags. Tray actions that change state rebuild TrayMenu from current model values and
 * reassign it to the icon, and a separate handler finds an uninstall command in the registry and
 * launches it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TunnelUI.Model;
using TunnelUI.Pages;
using TunnelUI.ViewModel;
using VPNCommon;
using Microsoft.Win32;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using Application = System.Windows.Application;

namespace EvviNoTunnelUI.View
{
    public partial class TunnelUIContainerWindow : Window
    {
        /// <summary>
        /// A single shared instance, so UpdateSidebarMenuItems can find, remove and re-insert this
        /// exact object in MenuItems.
        /// </summary>
        private static readonly SidebarMenuItem AccessMenuItem = new SidebarMenuItem()
        {
            Title = "Access",
            IconSource = "/Resources/Icons/SideMenu/access.png",
            IconSourceSelected = "/Resources/Icons/SideMenu/access_white.png"
        };
        /// <summary>
        /// Entries are listed in display order. Their Title strings are the keys
        /// SidebarListBox_SelectionChanged switches on, so a title with no matching case does
        /// nothing when selected.
        /// </summary>
        public List<SidebarMenuItem> MenuItems { get; set; } = 
            new List<SidebarMenuItem> 
            { 
                new SidebarMenuItem { Title = "Home", IconSource = "/Resources/Icons/SideMenu/home.png", IconSourceSelected = "/Resources/Icons/SideMenu/home_white.png" },
                AccessMenuItem,
                new SidebarMenuItem { Title = "Policy", IconSource = "/Resources/Icons/SideMenu/policy.png", IconSourceSelected = "/Resources/Icons/SideMenu/policy_white.png" },
                new SidebarMenuItem { Title = "Diagnostics", IconSource = "/Resources/Icons/SideMenu/diagnostic.png", IconSourceSelected = "/Resources/Icons/SideMenu/diagnostic_white.png" },
                new SidebarMenuItem { Title = "About", IconSource = "/Resources/Icons/SideMenu/about.png", IconSourceSelected = "/Resources/Icons/SideMenu/about_white.png" }
            };

        #region TunnelUI C# code
        /// <summary>
        /// key is not used here except to pass it on to the view model.
        /// </summary>
        public TunnelUIContainerWindow(string key)
        {
            // Logger is a static property, so every instance of this window writes through the
            // logger assigned by the most recent construction.
            Logger = Log4Net.GetLogger();
            // InitializeComponent ends the window's initialization, which runs OnInitialized and
            // creates TrayIcon; the view model built below is handed that icon, so this call must
            // come first.
            InitializeComponent();
            // get is Tunvpn mode
            bool isTunvpnMode = true;
            // The configuration is read from the machine-wide key first and then from the per-user
            // profile key. If both reads throw, isTunvpnMode keeps its default of true and the
            // second failure is logged.
            try
            {
                isTunvpnMode = Util.DeserializeXmlFromRegistry<CustomConfiguration>(@"SOFTWARE\EvviNo Tunnel\Tunnel", "CustomConfiguration", null, typeof(string[]), false, false).IsTunVpnMode;
            }
            catch (Exception)
            {
                // profile is deployed on a per-user basis
                try
                {
                    isTunvpnMode = Util.DeserializeXmlFromRegistry<CustomConfiguration>(@"SOFTWARE\EvviNo Tunnel\Tunnel\UserProfile", "CustomConfiguration", null, typeof(string[]), false, false).IsTunVpnMode;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "failed to get isTunVpnMode value");
                }
            }
            Logger.InfoLog("isTunVpnMode {0}", isTunvpnMode);
            // Mirrors the whole window layout when the current UI culture writes right to left.
            FlowDirection = !CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.LeftToRight : FlowDirection.RightToLeft;
            // ViewModel is assigned here, and InitializeSystemTrayMenu returns without building
            // anything while ViewModel is null, so the tray menu can only be built after this
            // line.
            ViewModel = new BradaDorViewModel(TrayIcon, this, isTunvpnMode, key);
            InitializeSystemTrayMenu();
            //add system tray to the windows
            TrayIcon.ContextMenu = TrayMenu;
            DataContext = ViewModel;
            //when the service tells the UI to exit (e.g. the device is not enrolled), the view
            //model's polling closes the app with this close action
            if (ViewModel.CloseAction == null) 
            {
                ViewModel.CloseAction = () => Application.Current.Shutdown();
            }
            // The Loaded handler hides the window and starts the view model's polling, so both
            // happen only once the window has been loaded.
            Loaded += BradaDorWindow_Loaded;
            Closing += ViewModel.OnWindowClosing;
            Closed += (s, e) => ViewModel.OnWindowClosing(s, null);

            // The activity page is created once and reused by the Home entries. Its callback
            // rebuilds the tray menu after a tunnel toggle made from that page.
            activityPage = new ActivityPage(ViewModel, new System.Action(ToggletunnelCallback));
            ContentFrame.Navigate(activityPage);
        }

        private void Min_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        /// <summary>
        /// Any state other than Normal, including Minimized, goes to Normal; Normal goes to
        /// Maximized.
        /// </summary>
        private void Max_Click(object sender, RoutedEventArgs e) =>
            WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        /// <summary>
        /// Close() ends up in OnClosing, which cancels it and only hides the window.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void NavButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Content text picks the page; text that matches no case leaves the
            // current page in place.
            var clicked = ((ToggleButton)sender).Content.ToString();
            switch (clicked)
            {
                case "Home":
                    ContentFrame.Navigate(activityPage);
                    break;
                case "Access":
                    // No traffic rules gives the not-configured page; any TunnelMode other than
                    // exactly "FULL_TUNNEL" (for example "PER_APP" or null) gives the app-based
                    // page; only "FULL_TUNNEL" gives the full-device page.
                    if (this.ViewModel.TunnelModel.TunnelTrafficRules == null)
                    {
                        ContentFrame.Navigate(new AccessPageNotConfigured());
                    }
                    else if (this.ViewModel.TunnelModel.TunnelTrafficRules.TunnelMode != "FULL_TUNNEL")
                    {
                        ContentFrame.Navigate(new AccessPageAppBased(this.ViewModel));
                    }
                    else
                    {
                        ContentFrame.Navigate(new AccessPageFullDevice(this.ViewModel));
                    }
                    break;
                case "Policy":
                    // Policy and About pages are rebuilt on every visit, so they show the model
                    // and IPC client as they are at click time.
                    ContentFrame.Navigate(new PolicyDetailsPage(this.ViewModel.TunnelModel, this.ViewModel.GetTunnelIpcClient(), this.ViewModel.IsTunVpnMode));
                    break;
                case "About":
                    ContentFrame.Navigate(new AboutTunnelPage(this, this.ViewModel.TunnelModel, this.ViewModel.GetTunnelIpcClient()));
                    break;
            }
        }

        // The Para to record the current status.
        private bool isSidebarCollapsed = false;
        // The Para to record the animation status.
        private const double SidebarExpandedWidth = 320;
        private const double SidebarCollapsedWidth = 0;
        private const double SidebarAnimationDurationMs = 200;

        // Title bar mouse down event to allow window dragging
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Created in OnInitialized and handed to the view model in the constructor.
        /// </summary>
        public NotifyIcon TrayIcon { get; set; }
        private static Log4Net Logger { get; set; }
        /// <summary>
        /// Replaced with a new ContextMenu each time InitializeSystemTrayMenu runs, so the icon
        /// only shows a new menu after it is assigned again.
        /// </summary>
        private ContextMenu TrayMenu { get; set; }
        private BradaDorViewModel ViewModel { get; }
        /// <summary>
        /// Brings both the tray menu and the sidebar in line with the current model. The menu is
        /// rebuilt and reattached before the Access entry is checked.
        /// </summary>
        public void UpdateSysTray()
        {
            this.InitializeSystemTrayMenu();
            TrayIcon.ContextMenu = TrayMenu;
            UpdateSidebarMenuItems();
        }

        private void UpdateSidebarMenuItems()
        {
            try
            {
                // Returns early while the view model or its model is missing, leaving the sidebar
                // unchanged.
                BradaDorModel tunnelModel = ViewModel?.TunnelModel;
                if (tunnelModel == null)
                {
                    return;
                }
                bool hideAccessPane = tunnelModel.HideAccessPane;
                // The two checks below make the update idempotent: Access is removed only if
                // present and inserted only if absent, so repeated calls never duplicate it.
                bool accessMenuItemExists = MenuItems.Contains(AccessMenuItem);

                if (hideAccessPane && accessMenuItemExists)
                {
                    // Dispatcher.Invoke runs the list change on the window's thread and waits for
                    // it, so this method can be called from other threads.
                    Dispatcher.Invoke(() =>
                    {
                        MenuItems.Remove(AccessMenuItem);
                        // List<T> raises no change notifications, so ItemsSource is cleared and
                        // set again to make the ListBox re-read the list.
                        SidebarListBox.ItemsSource = null;
                        SidebarListBox.ItemsSource = MenuItems;
                        // Selects the first entry, Home, so the selection does not stay on the
                        // Access entry that was just removed.
                        SidebarListBox.SelectedIndex = 0;
                    });
                }
                else if (!hideAccessPane && !accessMenuItemExists)
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Index 1 puts Access back right after Home, where the initial list has
                        // it.
                        MenuItems.Insert(1, AccessMenuItem);
                        SidebarListBox.ItemsSource = null;
                        SidebarListBox.ItemsSource = MenuItems;
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the sidebar keeps whatever state it had.
                Logger.ErrorLog("UpdateSidebarMenuItems Exception: {0}", ex);
            }
        }

        // <summary>
        // Window's OnInitialized(), initialize tray icon.
        // </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // The tray icon exists from window initialization onward; the constructor later passes
            // it to the view model and gives it a menu.
            TrayIcon = new NotifyIcon();
            TrayIcon.Click += TrayIcon_Click;
            // A single click raises both Click and MouseClick, so TrayIcon_Click and Status_Click
            // both run; Status_Click also shows the window.
            TrayIcon.DoubleClick += Status_Click;
            TrayIcon.MouseClick += Status_Click;
            TrayIcon.Icon = TunnelUI.Properties.Resources.ws1TunnelGray;
            // TrayMenu is still null here on first start; the constructor attaches the real menu
            // once the view model exists.
            TrayIcon.ContextMenu = TrayMenu;
            // The window starts hidden from the taskbar and minimized, and the Loaded handler
            // hides it, so at start only the tray icon is visible.
            ShowInTaskbar = false;
            WindowState = WindowState.Minimized;
            base.OnInitialized(e);
        }

        // <summary>
        // Window's OnClosing()
        // </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close request is cancelled and turned into a hide, so the window object stays
            // alive; only Application.Shutdown from the tray Exit item ends the program.
            e.Cancel = true;
            ShowInTaskbar = false;
            this.Hide();
        }
        // <summary>
        // Window's OnStateChanged()
        // </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
        }

        // <summary>
        // Window's Loaded handler, show tray icon.
        // </summary>
        private void BradaDorWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Save context
            var viewModel = (BradaDorViewModel)DataContext;
            // Captured on the UI thread during Loaded, so the view model gets the window's
            // synchronization context rather than a background one.
            viewModel.ViewContext = SynchronizationContext.Current;
            TrayIcon.Visible = true;
            this.Hide();
            // Polling starts only after the context above is stored and the icon is visible.
            ViewModel.BackgroundUpdatePolling();
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
        }

        /// <summary>
        /// Passed to ActivityPage in the constructor; it rebuilds TrayMenu from the current model
        /// state.
        /// </summary>
        public void ToggletunnelCallback()
        {
            InitializeSystemTrayMenu();
        }

        /// <summary>
        /// Win32 region functions: CreateRoundRectRgn makes a rounded-rectangle region, and
        /// SetWindowRgn applies a region to a window handle.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CreateRoundRectRgn")]
        private static extern IntPtr CreateRoundRectRgn
        (
            int nLeftRect, // x-coordinate of upper-left corner
            int nTopRect, // y-coordinate of upper-left corner
            int nRightRect, // x-coordinate of lower-right corner
            int nBottomRect, // y-coordinate of lower-right corner
            int nWidthEllipse, // width of ellipse
            int nHeightEllipse // height of ellipse
        );

        [DllImport("user32.dll", EntryPoint = "SetWindowRgn")]
        private static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        /// <summary>
        /// Builds a fresh tray menu from current state in fixed order: status, debug toggle,
        /// optional kernel trace item, optional tunnel toggle, Exit. Indexes come from a running
        /// counter, so with both optional items Exit gets index 4, and with neither it gets 2.
        /// </summary>
        private void InitializeSystemTrayMenu()
        {
            int debugItemIndex = 0;
            int kernelTraceItemIndex = 0;
            int index = 0;
            int toggleItemIndex = 0;

            if (ViewModel == null)
            {
                return;
            }

            MenuItem tunnelstatus = new MenuItem()
            {
                Index = index++,
                Text = TunnelUI.Properties.Resources.SystemTrayStatusLabel
            };

            TrayMenu = new ContextMenu();
            tunnelstatus.Click += Status_Click;
            // The debug item always takes index 1, since one of its two variants is always added.
            debugItemIndex = index++;
            MenuItem kernelTraceStart = null;
            MenuItem kernelTraceStop = null;
            MenuItem toggleTunnelOff = null;
            MenuItem toggleTunnelOn = null;
            MenuItem debugOff = null;
            MenuItem debugOn = null;

            TrayMenu.MenuItems.Add(tunnelstatus);
            // LOG_LEVEL values are compared as integers: a level at or above debug means debug
            // logging is on, so the menu offers turning it off, and otherwise offers turning it
            // on.
            if ((int)(Logger.LogLevel) >= (int)LOG_LEVEL.LOG_LVL_DEBUG)
            {
                debugOff = new MenuItem()
                {
                    Index = debugItemIndex,
                    Text = TunnelUI.Properties.Resources.SystemTrayDebugOff
                };
                debugOff.Click += SystemTrayLogDebugOff_Click;
                TrayMenu.MenuItems.Add(debugOff);
            }
            else
            {
                debugOn = new MenuItem()
                {
                    Index = debugItemIndex,
                    Text = TunnelUI.Properties.Resources.SystemTrayDebugOn
                };
                debugOn.Click += SystemTrayLogDebugOn_Click;
                TrayMenu.MenuItems.Add(debugOn);
            }

            // This query runs on every rebuild, so the kernel trace item reflects the service's
            // current state.
            KERNEL_TRACE_STATE kernelTraceState = ViewModel.GetKernelTraceState();
            // A KERNEL_TRACE_ERROR trace state does not overwrite the last known state, so a
            // failed query keeps the previous menu choice.
            if (kernelTraceState != KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR)
                ViewModel.TunnelModel.KernelTracerStarted = kernelTraceState;
            // Both start and stop items are created with the same index, but only the one matching
            // the trace state is added.
            if (ViewModel.TunnelModel.KernelTracerEnableMenu == true)
            {
                kernelTraceItemIndex = index++;
                kernelTraceStart = new MenuItem()
                {
                    Index = kernelTraceItemIndex,
                    Text = TunnelUI.Properties.Resources.SystemTrayKernelTraceStart
                };
                kernelTraceStart.Click += SystemTrayKernelTraceStart_Click;

                kernelTraceStop = new MenuItem()
                {
                    Index = kernelTraceItemIndex,
                    Text = TunnelUI.Properties.Resources.SystemTrayKernelTraceStop
                };
                kernelTraceStop.Click += SystemTrayKernelTraceStop_Click;

                // Any state other than started, including a remembered error state, shows the
                // Start item.
                if (ViewModel.TunnelModel.KernelTracerStarted == KERNEL_TRACE_STATE.KERNEL_TRACE_STRATED)
                {
                    TrayMenu.MenuItems.Add(kernelTraceStop);
                }
                else
                {
                    TrayMenu.MenuItems.Add(kernelTraceStart);
                }
            }

            // The tunnel on/off item follows the same pattern as the kernel trace item: both
            // variants share one index and only one is added.
            if (ViewModel.TunnelModel.TunnelToggleMenu == true)
            {
                toggleItemIndex = index++;
                toggleTunnelOn = new MenuItem()
                {
                    Index = toggleItemIndex,
                    Text = TunnelUI.Properties.Resources.SystemTrayEnableTunnel
                };
                toggleTunnelOn.Click += SystemTrayEnableTunnel_Click;

                toggleTunnelOff = new MenuItem()
                {
                    Index = toggleItemIndex,
                    Text = TunnelUI.Properties.Resources.SystemTrayDisableTunnel
                };
                toggleTunnelOff.Click += SystemTrayDisableTunnel_Click;

                // While a toggle is running, whichever item is shown is greyed out; the click
                // handlers also check this flag.
                toggleTunnelOn.Enabled = !ViewModel.IsToggleInProgress;
                toggleTunnelOff.Enabled = !ViewModel.IsToggleInProgress;

                // Any tunnel state other than ENABLED offers enabling the tunnel.
                if (ViewModel.TunnelModel.TunnelState == TUNNEL_STATE.ENABLED)
                {
                    TrayMenu.MenuItems.Add(toggleTunnelOff);
                }
                else
                {
                    TrayMenu.MenuItems.Add(toggleTunnelOn);
                }
            }

            // Exit always takes the last index, after any optional items.
            MenuItem tunnelExit = new MenuItem()
            {
                Index = index++,
                Text = TunnelUI.Properties.Resources.SystemTrayExitLabel
            };
            tunnelExit.Click += SystemTrayMenuExit_Click;

            TrayMenu.MenuItems.Add(tunnelExit);
        }

        //
        // TrayMenu_Click handler
        //
        private void TrayIcon_Click(object sender, EventArgs e)
        {
            // Restores the window's taskbar button and normal state but does not call Show; for a
            // single click, Status_Click does that.
            ShowInTaskbar = true;
            WindowState = WindowState.Normal;
        }

        //
        // Status System Tray menu click handler
        //
        private void Status_Click(object sender, EventArgs e)
        {
            ShowInTaskbar = true;
            WindowState = WindowState.Normal;
            // Show is needed because OnClosing and the Loaded handler hide the window, and
            // restoring WindowState alone does not make it visible again.
            this.Show();
        }

        //
        // SystemTray Menu Exit button 
        //
        private void SystemTrayMenuExit_Click(object sender, EventArgs e)
        {
            // The icon is hidden before shutdown so it is removed from the notification area while
            // the process is still running.
            TrayIcon.Visible = false;
            Application.Current.Shutdown();
        }

        private void SystemTrayLogDebugOff_Click(object sender, EventArgs e)
        {
            LOG_LEVEL logLevel = VPNCommon.LOG_LEVEL.LOG_LVL_INFO;
            // GetLogLevel("Warning") replaces the LOG_LVL_INFO initial value, so "debug off" drops
            // to the warning level.
            logLevel = Util.GetLogLevel("Warning");
            if (ViewModel != null)
            { 
                // The local log level, the tray menu and the diagnostics page change only when the
                // view model reports the update succeeded; on failure the menu keeps offering the
                // same action.
                if (ViewModel.UpdateLogLevel(logLevel))
                {
                    Logger.LogLevel = logLevel;
                    InitializeSystemTrayMenu();
                    TrayIcon.ContextMenu = TrayMenu;
                    // diagnosticPage stays null until Diagnostics is first opened, so before that
                    // only the tray menu changes.
                    diagnosticPage?.Toggle(false);
                }
            }
        }

        private void SystemTrayLogDebugOn_Click(object sender, EventArgs e)
        {
            try
            {
                LOG_LEVEL logLevel = VPNCommon.LOG_LEVEL.LOG_LVL_INFO;
                logLevel = Util.GetLogLevel("Debug");
                if (ViewModel != null)
                {
                    if (ViewModel.UpdateLogLevel(logLevel))
                    {
                        Logger.LogLevel = logLevel;
                        InitializeSystemTrayMenu();
                        TrayIcon.ContextMenu = TrayMenu;
                        diagnosticPage?.Toggle(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SystemTrayLogDebugOn_Click");
            }
        }

        private void SystemTrayKernelTraceStop_Click(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                Logger.DebugLog("SystemTrayKernelTraceStop_Click::StartStopKernelTrace");
                // On success the trace state is queried again, but the menu is rebuilt in every
                // case; InitializeSystemTrayMenu queries the state itself, so after a failure the
                // item still matches the service.
                if (ViewModel.StartStopKernelTrace(false) != KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR)
                {
                    ViewModel.GetKernelTraceState();
                }
                InitializeSystemTrayMenu();
                TrayIcon.ContextMenu = TrayMenu;
            }
            else
            {
                Logger.DebugLog("SystemTrayKernelTraceStop_Click viewmodel false");
            }
        }
        private void SystemTrayKernelTraceStart_Click(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                Logger.DebugLog("SystemTrayKernelTraceStart_Click::StartStopKernelTrace");
                // Same sequence as stopping, but it asks the view model to start the kernel trace.
                if (ViewModel.StartStopKernelTrace(true) != KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR)
                {
                    ViewModel.GetKernelTraceState();
                }
                InitializeSystemTrayMenu();
                TrayIcon.ContextMenu = TrayMenu;
            }
            else
            {
                Logger.DebugLog("SystemTrayKernelTraceStart_Click viewmodel false");
            }
        }

        //
        // Hookup menu handler
        //
        private void SystemTrayEnableTunnel_Click(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                // Clicks during a running toggle are dropped, so a second enable or disable cannot
                // start until the first finishes.
                if (ViewModel.IsToggleInProgress)
                {
                    Logger.DebugLog("SystemTrayEnableTunnel_Click ignored; a toggle operation is already in progress");
                    return;
                }
                Logger.DebugLog("SystemTrayEnableTunnel_Click::EnableDisableTunnel");
                ViewModel.ToggleTunnel(true);
                // The state is re-read before rebuilding, so the menu shows Disable or Enable
                // according to the state after the toggle.
                ViewModel.GetTunnelState();
                InitializeSystemTrayMenu();
                TrayIcon.ContextMenu = TrayMenu;
            }
            else
            {
                Logger.DebugLog("SystemTrayEnableTunnel_Click viewmodel false");
            }
        }
        private void SystemTrayDisableTunnel_Click(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                if (ViewModel.IsToggleInProgress)
                {
                    Logger.DebugLog("SystemTrayDisableTunnel_Click ignored; a toggle operation is already in progress");
                    return;
                }
                Logger.DebugLog("SystemTrayDisableTunnel_Click::EnableDisableTunnel");
                // Same sequence as enabling, with ToggleTunnel(false).
                ViewModel.ToggleTunnel(false);
                ViewModel.GetTunnelState();
                InitializeSystemTrayMenu();
                TrayIcon.ContextMenu = TrayMenu;
            }
            else
            {
                Logger.DebugLog("SystemTrayDisableTunnel_Click viewmodel false");
            }
        }

        /// <summary>
        /// After a Yes/No confirmation, this handler looks up the registered uninstall command,
        /// splits it into program and arguments, and starts it. Any failure is logged and the
        /// tunnel keeps running.
        /// </summary>
        private void SystemTrayUninstallTunnel_Click(object sender, EventArgs e)
        {
            try
            {
                Logger.InfoLog("SystemTrayUninstallTunnel_Click: initiating uninstall");
                var result = MessageBox.Show(
                    "Are you sure you want to uninstall EvviNo Tunnel?",
                    "Uninstall Tunnel",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    string uninstallString = GetTunnelUninstallString();
                    if (!string.IsNullOrEmpty(uninstallString))
                    {
                        // UninstallString is typically quoted: "msiexec.exe /I {GUID}" or "\"C:\Path\UninstallTool.exe\""
                        string fileName;
                        string arguments;
                        // Quoted form: "\"C:\Tools\Remove.exe\" /quiet" gives fileName
                        // C:\Tools\Remove.exe and arguments "/quiet". A missing closing quote
                        // stops the handler without launching anything.
                        if (uninstallString.StartsWith("\"", StringComparison.Ordinal))
                        {
                            int closingQuote = uninstallString.IndexOf('"', 1);
                            if (closingQuote < 0)
                            {
                                Logger.ErrorLog("SystemTrayUninstallTunnel_Click: malformed uninstall command: {0}", uninstallString);
                                return;
                            }
                            fileName = uninstallString.Substring(1, closingQuote - 1);
                            arguments = uninstallString.Substring(closingQuote + 1).Trim();
                        }
                        else
                        {
                            // Unquoted form splits at the first space: "msiexec.exe /I{ABC}" gives
                            // fileName msiexec.exe and arguments "/I{ABC}". A string with no space
                            // is used entirely as the file name with no arguments.
                            int firstSpace = uninstallString.IndexOf(' ');
                            fileName = firstSpace < 0 ? uninstallString : uninstallString.Substring(0, firstSpace);
                            arguments = firstSpace < 0 ? string.Empty : uninstallString.Substring(firstSpace + 1).Trim();
                        }

                        // msiexec registers /I {GUID}; switch it to /X to uninstall.
                        if (Regex.IsMatch(fileName, @"(?i)msiexec(\.exe)?$"))
                        {
                            // Only a leading /I followed by a braced code is rewritten,
                            // case-insensitively: "/I{ABC}" becomes "/X {ABC}", while other
                            // arguments pass through unchanged.
                            arguments = Regex.Replace(arguments, @"(?i)^/I\s*(\{[^}]+\})", "/X $1");
                        }

                        Logger.InfoLog("SystemTrayUninstallTunnel_Click: launching uninstall: {0} {1}", fileName, arguments);
                        // UseShellExecute lets the shell resolve a bare program name such as
                        // msiexec.exe and start it the same way a shell launch would.
                        Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
                    }
                    else
                    {
                        Logger.ErrorLog("SystemTrayUninstallTunnel_Click: could not determine uninstall command");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("SystemTrayUninstallTunnel_Click Exception: {0}", ex);
            }
        }

        /// <summary>
        /// Searches the 64-bit and 32-bit uninstall roots under HKLM, in that order, for an entry
        /// whose DisplayName contains either of the two names, case-insensitively. It returns the
        /// first non-empty UninstallString, or null when none is found or the registry read throws.
        /// </summary>
        private string GetTunnelUninstallString()
        {
            try
            {
                foreach (string uninstallRoot in new[]
                         {
                             @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                             @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
                         })
                {
                    // OpenSubKey returns null when a root is absent (for example no WOW6432Node on
                    // 32-bit Windows), and that root is skipped.
                    using (RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(uninstallRoot))
                    {
                        if (uninstallKey == null)
                        {
                            continue;
                        }

                        foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                        {
                            using (RegistryKey appKey = uninstallKey.OpenSubKey(subKeyName))
                            {
                                // appKey can be null if the subkey cannot be opened, and "as
                                // string" turns a non-string DisplayName into null, so such
                                // entries are skipped.
                                string displayName = appKey?.GetValue("DisplayName") as string;
                                if (displayName != null
                                    && (displayName.IndexOf("EvviNo Tunnel", StringComparison.OrdinalIgnoreCase) >= 0
                                        || displayName.IndexOf("EvteTo Tunnel", StringComparison.OrdinalIgnoreCase) >= 0))
                                {
                                    string uninstallString = appKey.GetValue("UninstallString") as string;
                                    // A matching entry without a usable UninstallString does not
                                    // end the search; later entries are still checked.
                                    if (!string.IsNullOrEmpty(uninstallString))
                                    {
                                        return uninstallString;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("GetTunnelUninstallString Exception: {0}", ex);
            }
            return null;
        }

        private void SidebarListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection can become null, for example when ItemsSource is reset in
            // UpdateSidebarMenuItems, and the handler ignores it.
            if (!(SidebarListBox.SelectedItem is SidebarMenuItem selectedItem))
                return;

            var clicked = selectedItem.Title;
            switch (clicked)
            {
                case "Home":
                    ContentFrame.Navigate(activityPage);
                    break;
                case "Access":
                    if (this.ViewModel.TunnelModel.TunnelTrafficRules == null)
                    {
                        ContentFrame.Navigate(new AccessPageNotConfigured());
                    }
                    else if (this.ViewModel.TunnelModel.TunnelTrafficRules.TunnelMode != "FULL_TUNNEL")
                    {
                        ContentFrame.Navigate(new AccessPageAppBased(this.ViewModel));
                    }
                    else
                    {
                        ContentFrame.Navigate(new AccessPageFullDevice(this.ViewModel));
                    }
                    break;
                case "Policy":
                    ContentFrame.Navigate(new PolicyDetailsPage(this.ViewModel.TunnelModel, this.ViewModel.GetTunnelIpcClient(), this.ViewModel.IsTunVpnMode));
                    break;
                case "Diagnostics":
                    // The diagnostics page is created on first visit and then kept, so the debug
                    // tray handlers can reach it through diagnosticPage.
                    if (diagnosticPage == null)
                    {
                        diagnosticPage = new DiagnosticPage(Logger, ViewModel);
                    }
                    ContentFrame.Navigate(diagnosticPage);
                    break;
                case "About":
                    ContentFrame.Navigate(new AboutTunnelPage(this, this.ViewModel.TunnelModel, this.ViewModel.GetTunnelIpcClient()));
                    break;
            }
        }

        private DiagnosticPage diagnosticPage;
        private ActivityPage activityPage;

        private void SidebarToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The sidebar elements are looked up by name at click time; if either is missing, the
            // click does nothing.
            var sidebarHost = FindName("SidebarHost") as FrameworkElement;
            var sidebarIcon = FindName("SidebarToggleIcon") as TextBlock;
            if (sidebarHost == null || sidebarIcon == null)
                return;

            double fromWidth;
            double toWidth;
            if (!isSidebarCollapsed)
            {
                // ActualWidth is 0 before layout, so the constant width is used as the starting
                // point instead; for example, collapsing then animates 320 to 0.
                fromWidth = sidebarHost.ActualWidth > 0 ? sidebarHost.ActualWidth : SidebarExpandedWidth;
                toWidth = SidebarCollapsedWidth;
                // The flag flips right away, so a click during the animation reverses from the
                // current ActualWidth rather than waiting for the animation to finish.
                isSidebarCollapsed = true;
                sidebarIcon.Text = "\uE76C";
            }
            else
            {
                fromWidth = sidebarHost.ActualWidth > 0 ? sidebarHost.ActualWidth : SidebarCollapsedWidth;
                toWidth = SidebarExpandedWidth;
                isSidebarCollapsed = false;
                sidebarIcon.Text = "\uE76B";
            }

            var anim = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = fromWidth,
                To = toWidth,
                Duration = System.TimeSpan.FromMilliseconds(SidebarAnimationDurationMs),
                EasingFunction = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut }
            };

            // Removing any running animation first lets the Width assignment below take effect,
            // since an active animation overrides a local value.
            sidebarHost.BeginAnimation(FrameworkElement.WidthProperty, null);
            sidebarHost.Width = fromWidth;

            // When the animation finishes, it is removed and Width is set to the target as a local
            // value, so the final width stays and the next toggle starts from it.
            anim.Completed += (s, args) =>
            {
                sidebarHost.BeginAnimation(FrameworkElement.WidthProperty, null);
                sidebarHost.Width = toWidth;
            };

            // The 200 ms quadratic ease-in-out animation runs from the current width to the target
            // width.
            sidebarHost.BeginAnimation(FrameworkElement.WidthProperty, anim);
        }
        #endregion
    }
}
