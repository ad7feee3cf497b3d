namespace TunnelUI
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using VPNCommon;
    using Application = System.Windows.Application;
    using EvviNoTunnelUI.View;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, IDisposable
    {
        private Mutex singleInstanceMutex;

        private EventWaitHandle singleInstanceWindowEventHandle;

        private Thread windowEventThread;
        
        private bool disposed;

        private EnrollmentWindows container;

        private string decryptedKey;

        ~App()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Gets or sets the tunnel window.
        /// </summary>
        /// <value>
        /// The tunnel window.
        /// </value>
        private TunnelUIContainerWindow TunnelWindow { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the window event handling thread has gracefully
        /// exited.
        /// </summary>
        /// <value>
        ///   <c>true</c> if exited; otherwise, <c>false</c>.
        /// </value>
        private bool Exited { get; set; }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool status;
            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            // Identifies the global named mutex string
            string mutexName = string.Format(
                CultureInfo.InvariantCulture,
                "Local\\{{{0}}}{{{1}}}",
                currentAssembly.GetType().GUID,
                currentAssembly.GetName().Name);

            // The mutex is created already owned. status is false when another process in this
            // session already holds the name.
            this.singleInstanceMutex = new Mutex(
                true,
                mutexName,
                out status);

            // A named auto-reset event through which a second launch asks the running instance to
            // show its window. Each Set releases one wait.
            this.singleInstanceWindowEventHandle = new EventWaitHandle(
                false,
                EventResetMode.AutoReset,
                "BradaDorUI");

            // The mutex reference is dropped below so that Dispose never calls ReleaseMutex on a
            // mutex this process does not own, which would throw.
            if (status == false)
            {
                // This is because event should be auto reset till the time the
                // application lives and it should not be released implicitly
                // when the waiting thread wakes up.
                this.singleInstanceMutex = null;
                // The second instance signals the first and exits before creating any window.
                this.singleInstanceWindowEventHandle.Set();

                Application.Current.Shutdown();
                return;
            }

            // The listener thread starts before any window exists, so its callback must tolerate a
            // null TunnelWindow.
            this.windowEventThread = new Thread(new ParameterizedThreadStart(this.ThreadProc));
            this.windowEventThread.Start(null);

            base.OnStartup(e);

            string[] parameters = e.Args;

            try
            {
                // A logging setup failure is written to the event log, and startup continues
                // without file logging.
                Log4Net.GetLogger().Init(true);
            }
            catch (Exception logInitException)
            {
                VPNCommon.EventLogger.LogException(logInitException);
            }
            
            // One argument opens the tunnel window, and two arguments starting with "RadiusDialog"
            // open the enrollment wizard. Any other count opens no window and shuts the
            // application down.
            if (parameters.Length == 1)
            {
                this.decryptedKey = parameters[0];
                this.TunnelWindow = new TunnelUIContainerWindow(this.decryptedKey);
                this.TunnelWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                this.TunnelWindow.WindowState = System.Windows.WindowState.Normal;
                this.TunnelWindow.Show();
            }
            else if (parameters.Length == 2 && parameters[0].CompareTo("RadiusDialog") == 0)
            {
                this.decryptedKey = parameters[1];
                this.container = new EnrollmentWindows(this.decryptedKey);
                this.container.Show();
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// This method is called by the OS when the application is existing.  This method will gracefully
        /// exit the event handling thread.
        /// </summary>
        /// <param name="e">args describing the application exit state.</param>
        protected override void OnExit(ExitEventArgs e)
        {
            if (this.TunnelWindow != null)
            {
                this.TunnelWindow.TrayIcon.Visible = false;
                this.TunnelWindow.Hide();
            }

            // ThreadProc checks this flag at least every 500 ms, which bounds how long Join waits
            // for the loop to notice it.
            this.Exited = true;

            if (this.windowEventThread != null)
            {
                this.windowEventThread.Join();
            }

            base.OnExit(e);
        }

        /// <summary>
        /// Called when [session ending].
        /// This function will hide the notify icon, so that
        /// when system shutdown there won't be any left-over
        /// tray icon.
        /// </summary>
        /// <param name="e">The <see cref="SessionEndingCancelEventArgs"/> instance containing the event data.</param>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            if (this.TunnelWindow != null)
            {
                this.TunnelWindow.TrayIcon.Visible = false;
                this.TunnelWindow.Hide();
            }

            base.OnSessionEnding(e);
        }

        private void ThreadProc(object data)
        {
            while (!this.Exited)
            {
                // The timeout keeps the loop from blocking indefinitely so it can observe Exited.
                if (this.singleInstanceWindowEventHandle.WaitOne(500) == true)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            // Only the tunnel window is restored. A launch signal arriving while
                            // the enrollment wizard runs shows nothing.
                            if (this.TunnelWindow != null)
                            {
                                this.TunnelWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                this.TunnelWindow.Show();
                                this.TunnelWindow.ShowInTaskbar = true;
                                this.TunnelWindow.WindowState = System.Windows.WindowState.Normal;
                            }
                        }));
                }
            }
        }

        /// <summary>
        /// Implements IDispose
        /// </summary>
        /// <param name="disposing">For xml documentation.</param>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.singleInstanceMutex != null)
                    {
                        // This runs only for the first instance, which created the mutex as its
                        // owner.
                        this.singleInstanceMutex.ReleaseMutex();
                        this.singleInstanceMutex.Close();
                        this.singleInstanceMutex.Dispose();
                    }

                    // TunnelWindow exists only in the one-argument launch mode, hence the null
                    // checks.
                    this.TunnelWindow?.TrayIcon?.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
