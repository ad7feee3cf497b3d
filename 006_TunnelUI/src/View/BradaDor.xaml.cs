/*
 * Runs the tunnel client's main window, which lives in the system tray: the window starts
 * minimized and hidden, and a WinForms NotifyIcon with a context menu is how the user reaches it.
 * WPF calls OnInitialized from inside InitializeComponent, so the tray icon already exists when
 * the constructor builds the view model around it. Only after that can InitializeSystemTrayMenu
 * produce a real menu. Each tray action that changes state (kernel tracing or the tunnel toggle)
 * asks the view model to act and then rebuilds the whole menu, which re-reads the trace state and
 * picks start/stop or enable/disable items from the model. Closing the window only hides it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TunnelUI.Properties;
using VPNCommon;
using System.Windows.Forms;
using System.Globalization;


namespace TunnelUI.View
{
    /// <summary>
    /// Interaction logic for BradaDor.xaml
    /// </summary>
    public partial class BradaDor : Window
    {
        /// <summary>
        /// Created in OnInitialized, which runs inside InitializeComponent, so it is already set
        /// when the constructor hands it to the view model.
        /// </summary>
        public System.Windows.Forms.NotifyIcon TrayIcon { get; set; }
        /// <summary>
        /// The key is passed through unchanged to the view model; the logger is assigned first
        /// because the registry fallback below logs through it.
        /// </summary>
        public BradaDor(string key)
        {
            Logger = VPNCommon.Log4Net.GetLogger();
            InitializeComponent();
            // The culture name is upper-cased and compared whole, so fr-FR, de-DE and pt-BR match,
            // while ES, CS and PL match only the neutral names es, cs and pl; es-ES, for instance,
            // takes the 310-pixel branch. Matching cultures get a 340-pixel second column.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name.ToUpper().Equals("FR-FR")
                || System.Globalization.CultureInfo.CurrentUICulture.Name.ToUpper().Equals("DE-DE")
                || System.Globalization.CultureInfo.CurrentUICulture.Name.ToUpper().Equals("ES")
                || System.Globalization.CultureInfo.CurrentUICulture.Name.ToUpper().Equals("PT-BR")
                || System.Globalization.CultureInfo.CurrentUICulture.Name.ToUpper().Equals("CS")
                || System.Globalization.CultureInfo.CurrentUICulture.Name.ToUpper().Equals("PL"))
            {
                MainGrid.ColumnDefinitions[1].Width = new GridLength(340,GridUnitType.Pixel);
            }
            else {
                MainGrid.ColumnDefinitions[1].Width = new GridLength(310,GridUnitType.Pixel);

            }

            // Getting IsTunVpnMode from registry
            var isTunVpnMode = true;
            // Reads IsTunVpnMode from the CustomConfiguration XML under the Tunnel key and falls
            // back to its UserProfile subkey when the first read throws; if both throw, the error
            // is logged and the default of true stays.
            try
            {
              isTunVpnMode = Util.DeserializeXmlFromRegistry<VPNCommon.CustomConfiguration>("SOFTWARE\\EvviNo Tunnel\\Tunnel", "CustomConfiguration", null, typeof(string[]), addProductKeyPrefix: false, decrypt: false).IsTunVpnMode; 
            }
            catch (Exception) 
            {
                try
                {
                   isTunVpnMode = Util.DeserializeXmlFromRegistry<VPNCommon.CustomConfiguration>("SOFTWARE\\EvviNo Tunnel\\Tunnel\\UserProfile", "CustomConfiguration", null, typeof(string[]), addProductKeyPrefix: false, decrypt: false).IsTunVpnMode; 
                }
                catch (Exception e)
                {
                   Logger.LogException(e,"failed to get isTunVpnMode value");
                }
            }
            Logger.InfoLog("isTunVpnMode {0}",isTunVpnMode);
            this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;
            // The view model receives the tray icon built during InitializeComponent, a new
            // container window created with an empty string, false, and the key.
            this.ViewModel = new TunnelUI.ViewModel.BradaDorViewModel(TrayIcon, new EvviNoTunnelUI.View.TunnelUIContainerWindow(""),false, key);


            // Must come after the view model is created, because InitializeSystemTrayMenu returns
            // without building anything while ViewModel is null; TrayMenu stays unset until this
            // call.
            InitializeSystemTrayMenu();
            TrayIcon.ContextMenu = TrayMenu;
            DataContext = ViewModel;

            VPNCommon.Configuration configurationManager = VPNCommon.Configuration.GetInstance();
            // A view model that supplies no CloseAction gets one that shuts the whole application
            // down.
            if(ViewModel.CloseAction == null)
            {
                ViewModel.CloseAction = () => System.Windows.Application.Current.Shutdown();
            }

            // On load the window records its synchronization context, shows the tray icon, hides
            // itself and starts polling; the Closed event also goes to the view model's closing
            // handler, with null event arguments.
            Loaded += BradaDorWindow_Loaded;
            Closing += ViewModel.OnWindowClosing;
            Closed += (s, e) => ViewModel.OnWindowClosing(s, null);
        }

        /** <summary>
         * updates the system tray context sensitive menu items with most latest 
         * state this method is especially useful when we need to update the 
         * system tray menu items dynamically, for example when the state of the
         * log level switches from DEBUG to WARNING, this function is useful
         * to update the system tray context based on the updated log level 
         * </summary>
         * @see InitializeSystemTrayMenu
         */
        public void UpdateSysTray() 
        {
            // Both steps are needed, since the rebuild creates a new ContextMenu that the icon
            // shows only once it is reassigned.
            InitializeSystemTrayMenu();
            TrayIcon.ContextMenu = TrayMenu;
        }


        /// <summary>
        /// This must be called within the window.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            // The icon starts gray. Click and MouseClick are both wired, so a click reaches
            // Status_Click as well as TrayIcon_Click. TrayMenu is still null at this point because
            // the constructor has not built it yet.
            this.TrayIcon = new NotifyIcon();
            this.TrayIcon.Click += this.TrayIcon_Click;
            this.TrayIcon.DoubleClick += this.Status_Click;
            this.TrayIcon.MouseClick += this.Status_Click;
            this.TrayIcon.Icon = TunnelUI.Properties.Resources.ws1TunnelGray;
            this.TrayIcon.ContextMenu = TrayMenu;
            // The window begins minimized and out of the taskbar; Loaded then hides it so only the
            // tray icon remains.
            this.ShowInTaskbar = false;
            this.WindowState = WindowState.Minimized;

            base.OnInitialized(e);
        }

        /// <summary>
        /// A handler for what happens to this window when it is 
        /// closing.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps the window object and its tray icon alive, leaving shutdown to the
            // exit menu item or the view model's CloseAction.
            e.Cancel = true;
            this.ShowInTaskbar = false;
            this.Hide();
        }

        /// <summary>
        /// A handler for window state changes.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
        }

        /// <summary>
        /// Runs on the UI thread, so the context stored on the view model is the dispatcher's
        /// synchronization context; the icon becomes visible only now, and polling starts after the
        /// window is hidden.
        /// </summary>
        private void BradaDorWindow_Loaded(object sender,
            RoutedEventArgs e)
        {
            ((TunnelUI.ViewModel.BradaDorViewModel)this.DataContext).ViewContext =
                    System.Threading.SynchronizationContext.Current;

            // When things are loaded, we need to enable the icon.
            TrayIcon.Visible = true;
            this.Hide();
            ViewModel.BackgroundUpdatePolling();
        }

        /// <summary>
        /// Builds the System Tray Manager.
        /// </summary>
        private void InitializeSystemTrayMenu()
        {
            // each_menu_item_index is the next free position. Each optional group takes one value,
            // shared by its start/stop or enable/disable pair because only one item of the pair is
            // added. With both groups on, the indexes are status 0, trace 1, tunnel 2, exit 3;
            // with neither, exit gets 1.
            int menu_index = 0 ;
            int each_menu_item_index = 0;

            // Leaves TrayMenu untouched while there is no view model.
            if (ViewModel == null)
            {
                return;
            }

            // Application Label
            System.Windows.Forms.MenuItem statusLabelItem = new System.Windows.Forms.MenuItem()
            {
                Index = 0,
                Text = TunnelUI.Properties.Resources.SystemTrayStatusLabel
            };

            // A new ContextMenu is built on every call; callers assign it to TrayIcon.ContextMenu
            // afterwards for the change to appear.
            TrayMenu = new System.Windows.Forms.ContextMenu();
            

            // Display Status
            statusLabelItem.Click += this.Status_Click;
            each_menu_item_index++;

            // Kernel Traces
            System.Windows.Forms.MenuItem kernelTraceStartMenu = null;
            System.Windows.Forms.MenuItem kernelTraceStopMenu = null;

            // Enable Disable tunnel
            System.Windows.Forms.MenuItem startTunnelMenu = null;
            System.Windows.Forms.MenuItem stopTunnelMenu = null;
            // The status label is always the first item, and exit is always the last.
            TrayMenu.MenuItems.Add(statusLabelItem);

            // We want to read the fresh kernel trace state before we decide to show the menu options 
                VPNCommon.KERNEL_TRACE_STATE kernel_trace_state = ViewModel.GetKernelTraceState();
                // A KERNEL_TRACE_ERROR reply keeps the last known trace state rather than
                // overwriting it.
                if (kernel_trace_state != VPNCommon.KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR)
                {
                    ViewModel.TunnelModel.KernelTracerStarted = kernel_trace_state;
                }

            // Each flag controls its own group on its own; when both are false only the status and
            // exit items appear.
            if (ViewModel.TunnelModel.KernelTracerEnableMenu || ViewModel.TunnelModel.TunnelToggleMenu)
            {

                if (ViewModel.TunnelModel.KernelTracerEnableMenu)
                {
                    menu_index = each_menu_item_index++;
                    // Start Kernel Tracing
                    kernelTraceStartMenu = new System.Windows.Forms.MenuItem()
                    {
                        Index = menu_index,
                        Text = TunnelUI.Properties.Resources.SystemTrayKernelTraceStart
                    };

                    kernelTraceStartMenu.Click += SystemTrayKernelTraceStart_Click;


                    kernelTraceStopMenu = new System.Windows.Forms.MenuItem()
                    {
                        Index = menu_index,
                        Text = TunnelUI.Properties.Resources.SystemTrayKernelTraceStop
                    };


                    kernelTraceStopMenu.Click += SystemTrayKernelTraceStop_Click;


                    // The stop item is shown only while tracing is KERNEL_TRACE_STRATED; any other
                    // state offers start.
                    if (ViewModel.TunnelModel.KernelTracerStarted == VPNCommon.KERNEL_TRACE_STATE.KERNEL_TRACE_STRATED)
                    {
                        TrayMenu.MenuItems.Add(kernelTraceStopMenu);
                    }
                    else
                    {
                        TrayMenu.MenuItems.Add(kernelTraceStartMenu);
                    }
                }

                if (ViewModel.TunnelModel.TunnelToggleMenu)
                { 

                        // Start Tunnel Menu
                        menu_index = each_menu_item_index++;
                        startTunnelMenu = new System.Windows.Forms.MenuItem()
                        {
                            Index = menu_index,
                            Text = TunnelUI.Properties.Resources.SystemTrayEnableTunnel
                        };


                        startTunnelMenu.Click += SystemTrayEnableTunnel_Click;


                        // Stop Tunnel Menu
                        stopTunnelMenu  = new System.Windows.Forms.MenuItem()
                        {
                            Index = menu_index,
                            Text = TunnelUI.Properties.Resources.SystemTrayDisableTunnel
                        };

                        stopTunnelMenu.Click += SystemTrayDisableTunnel_Click;

                        // The tunnel item offers disable while the tunnel is ENABLED and enable
                        // otherwise.
                        if (ViewModel.TunnelModel.TunnelState == VPNCommon.TUNNEL_STATE.ENABLED)
                        {
                            TrayMenu.MenuItems.Add(stopTunnelMenu);
                        }
                        else
                        {
                            TrayMenu.MenuItems.Add(startTunnelMenu);
                        }

                }



            }

            // Application Exit MenuItem
            System.Windows.Forms.MenuItem menuExit = new System.Windows.Forms.MenuItem()
            {
                Index = each_menu_item_index++,
                Text = TunnelUI.Properties.Resources.SystemTrayExitLabel
            };

            menuExit.Click += this.SystemTrayMenuExit_Click;
            TrayMenu.MenuItems.Add(menuExit);

        }

        private void TrayIcon_Click(object sender, EventArgs e)
        {
            // Restores the window state and taskbar button without calling Show; Status_Click,
            // reached by the same click through MouseClick, does the Show.
            this.ShowInTaskbar = true;
            this.WindowState = System.Windows.WindowState.Normal;
        }

        /// <summary>
        /// Show is needed because Loaded and OnClosing hide the window, and changing WindowState
        /// does not make a hidden window visible again.
        /// </summary>
        private void Status_Click(object sender, EventArgs e)
        {
            this.ShowInTaskbar = true;
            this.WindowState = System.Windows.WindowState.Normal;
            this.Show();
        }

        private void SystemTrayMenuExit_Click(object sender, EventArgs e)
        {
            // Hiding the icon first takes it out of the notification area before the application
            // shuts down.
            TrayIcon.Visible = false;
            System.Windows.Application.Current.Shutdown();
        }


        /// <summary>
        /// Resolves the level by the name "Warning"; the logger level and the menu change only when
        /// the view model reports that the update succeeded.
        /// </summary>
        private  void SystemTrayLogDebugOff_Click(object sender, EventArgs e)
        {

            VPNCommon.LOG_LEVEL logLevel = VPNCommon.LOG_LEVEL.LOG_LVL_WARNING;
            logLevel = VPNCommon.Util.GetLogLevel("Warning");
            if (ViewModel != null)
            {
                if (ViewModel.UpdateLogLevel(logLevel))
                {
                    Logger.LogLevel = logLevel;
                    InitializeSystemTrayMenu();
                    TrayIcon.ContextMenu = TrayMenu;
                }
            }
        }

        /// <summary>
        /// Same as the Warning handler, but resolves the level by the name "Debug".
        /// </summary>
        private void SystemTrayLogDebugOn_Click(object sender, EventArgs e)
        {

            VPNCommon.LOG_LEVEL logLevel = VPNCommon.LOG_LEVEL.LOG_LVL_WARNING;
            logLevel = VPNCommon.Util.GetLogLevel("Debug");
            if (ViewModel != null)
            {
                if (ViewModel.UpdateLogLevel(logLevel))
                {
                    Logger.LogLevel = logLevel;
                    InitializeSystemTrayMenu();
                    TrayIcon.ContextMenu = TrayMenu;
                }
            }

        }

        private void SystemTrayKernelTraceStop_Click(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                Logger.DebugLog("SystemTrayKernelTraceStop_Click::StartStopKernelTrace");
                // False asks the view model to stop tracing. On KERNEL_TRACE_ERROR the follow-up
                // query is skipped. Either way the menu rebuild queries the trace state itself and
                // keeps the last known value on error, so the item shown follows the service's
                // answer.
                var kernelTracerState = ViewModel.StartStopKernelTrace(false);
                if (kernelTracerState != VPNCommon.KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR)
                {
                    kernelTracerState = ViewModel.GetKernelTraceState();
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
                // True asks the view model to start tracing; the rest mirrors the stop handler.
                var kernelTracerState = ViewModel.StartStopKernelTrace(true);
                if (kernelTracerState != VPNCommon.KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR)
                {
                    kernelTracerState = ViewModel.GetKernelTraceState();
                }
                InitializeSystemTrayMenu();
                TrayIcon.ContextMenu = TrayMenu;
            }
            else
            {
                Logger.DebugLog("SystemTrayKernelTraceStart_Click viewmodel false");
            }
        }

        private void SystemTrayEnableTunnel_Click(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                Logger.DebugLog("SystemTrayEnableTunnel_Click::EnableDisableTunnel");
                // The order is toggle, query, then rebuild, because the rebuild shows the disable
                // item only while TunnelModel.TunnelState is ENABLED.
                ViewModel.ToggleTunnel(true);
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
                Logger.DebugLog("SystemTrayDisableTunnel_Click::EnableDisableTunnel");
                // Same sequence as the enable handler, with false passed to ToggleTunnel.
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
        /// Replaced by each call to InitializeSystemTrayMenu.
        /// </summary>
        private System.Windows.Forms.ContextMenu TrayMenu { get; set; }
        /// <summary>
        /// Set once in the constructor and never reassigned.
        /// </summary>
        private TunnelUI.ViewModel.BradaDorViewModel ViewModel { get; }
        /// <summary>
        /// Static, so it is shared by all instances and reassigned by each constructor call.
        /// </summary>
        private static VPNCommon.Log4Net Logger { get; set; }
    }
}
