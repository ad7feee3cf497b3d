/*
 * Runs a tunnel client as a Windows service and exposes static query and control methods over one
 * shared tunnel client and its configuration manager, plus the registry helpers and the two
 * enrollment stores (a primary database and LiteDb). The constructor prepares the registry and
 * logging, then creates the two shared objects. OnStart hands the slow work to a background
 * thread. That thread reports the service as running, initializes the configuration manager and
 * publishes TunnelClientControlInterface over an IPC remoting channel. Session, power,
 * custom-command and stop notifications are routed to the same shared objects, so the static
 * methods only work once a service instance has been constructed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security;
using System.Security.Principal;
using System.Threading;

using VPNCommon;
using TunnelClient;
using TunnelClient.Storage;
using TunnelClient.Storage.DBHelper;
using Enrollment.Entity;
using Newtonsoft.Json;
using AgentEnrollment.Processor;

namespace BradaDor
{
    public class EvviNoTunnel : ServiceBase
    {
        /// <summary>
        /// Shared by the static accessors and the instance handlers; InitLogger in the constructor
        /// sets it up before the first version line is written.
        /// </summary>
        private static readonly Log4Net Logger = Log4Net.GetLogger();
        /// <summary>
        /// Static so the static accessors can reach the client the constructor creates. It stays
        /// null until then, and GetConnectedSinceUtc is the only accessor that checks for that.
        /// </summary>
        private static TunnelClient.TunnelClient tunnelClient;
        /// <summary>
        /// Built around tunnelClient in the constructor. OnPowerEvent is the only caller that
        /// null-checks it; the other callers assume construction has finished.
        /// </summary>
        private static TunnelClient.ConfigurationManager configurationManager;
        /// <summary>
        /// Created once by OnstartInitialization and unregistered in OnStop. The null check there
        /// keeps a repeated initialization from registering a second server channel.
        /// </summary>
        private IpcServerChannel ipcServerChannel;
        /// <summary>
        /// Holds OnstartInitialization so OnStart can return to the service control manager at
        /// once; OnStop aborts it if it is still running.
        /// </summary>
        private Thread initializationThread;
        private IContainer components = null;
        /// <summary>
        /// Custom control code that OnCustomCommand compares incoming commands against before
        /// launching the UI dialog; any other code is ignored.
        /// </summary>
        private readonly int radiusDialog = 222;

        /// <summary>
        /// Lets the service report pending, running and stopped states itself, with a wait hint,
        /// around its long start and stop work.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        /// <summary>
        /// Order matters here. The registry subkey is checked before the configuration mode is
        /// read. client_mode is refreshed only when the mode equals STC (ignoring case) and hub
        /// enrollment is set. The logger is initialized before the first log line, and the tunnel
        /// client is created before the configuration manager that wraps it. An exception from
        /// InitLogger is rethrown, so construction fails as a whole.
        /// </summary>
        public EvviNoTunnel()
        {
            InitializeComponent();
            CanShutdown = true;
            CanStop = true;
            CanHandleSessionChangeEvent = true;
            CanHandlePowerEvent = true;
            Util.CheckAndSetIncSubKey();
            if ((Util.GetConfigurationMode().Equals("STC", StringComparison.OrdinalIgnoreCase)) && (Util.GetHubEnrollmentStatus()))
            {
                Util.CheckAndUpdateClientMode(); // To update client_mode during post upgrade
            }
            InitLogger();
            AssemblyName assemblyInfo = Assembly.GetExecutingAssembly().GetName();
            // Writes the executing assembly's name and version, followed by OS details, as the
            // first lines of every service run.
            Logger.AlwaysLog("{0}, Version {1}", Assembly.GetExecutingAssembly().GetName().Name, assemblyInfo.Version.ToString());
            Logger.AlwaysLog(Util.GetOSDetails());
            tunnelClient = new TunnelClient.TunnelClient();
            configurationManager = new TunnelClient.ConfigurationManager(tunnelClient);
        }

        /// <summary>
        /// Reads live state from the shared client without a try block, so calling it before
        /// construction throws a NullReferenceException.
        /// </summary>
        public static VPN_STATE GetConnectionStatus()
        {
            return tunnelClient.VpnState;
        }

        public static bool GetDesktopNotificationFlag()
        {
            return tunnelClient.EnableDesktopNotification;
        }

        public static VPN_DISCONNECTED_REASON GetDisconnectReason()
        {
            return tunnelClient.VpnDisconnectedReason;
        }

        /// <summary>
        /// The log_level setting holds the enum's integer value as text, so "3" yields
        /// (LOG_LEVEL)3. There is no range check, so any integer is cast as it is. A missing or
        /// non-numeric value is logged and the exception is passed on to the caller.
        /// </summary>
        public static LOG_LEVEL GetLogLevel()
        {
            try {
                return (LOG_LEVEL)int.Parse(Configuration.GetInstance()["log_level"]);
            } catch (Exception e) {
                Logger.LogException(e, "Exception while getting the log level.");
                throw e;
            }
        }

        public static String GetTunnelServerUrl()
        {
            try {
                return Configuration.GetInstance()["tunnel_server_address"];
            } catch (Exception e) {
                Logger.LogException(e, "Exception while getting the tunnel server url.");
                throw e;
            }
        }

        /// <summary>
        /// Stores the level's integer value as LogLevel under the Tunnel key and returns whatever
        /// success flag the registry helper reports.
        /// </summary>
        public static bool SetTunnelLogLevel(LOG_LEVEL nLevel)
        {
            Logger.InfoLog("Tunnel:: SetTunnelLogLevel {0}", nLevel);
            return Util.UpdateRegistryKeyStringValue("SOFTWARE\\EvviNo Tunnel\\Tunnel", "LogLevel", (int)nLevel);
        }

        /// <summary>
        /// Failures from the native tracer call are logged with the requested flag and turned into
        /// KERNEL_TRACE_ERROR rather than thrown.
        /// </summary>
        public static KERNEL_TRACE_STATE StartKernelTrace(bool bStartStop)
        {
            try {
                Logger.InfoLog("Tunnel:: StartKernelTrace {0}", bStartStop);
                return ClientRunTimeAdapter.StartStopKernelTracer(bStartStop);
            } catch (Exception e) {
                Logger.LogException(e, String.Format("Tunnel::StartKernelTrace Exception bStartStop {0}.", bStartStop));
            }

            return KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR;
        }

        public static TUNNEL_STATE ToggleTunnel(bool toggleTunnel)
        {
            // Stays ERROR unless the registry update returns a state without throwing.
            TUNNEL_STATE tunnelState = TUNNEL_STATE.ERROR;
            try {
                Logger.InfoLog("Tunnel::ToggleTunnel {0}", toggleTunnel);
                tunnelState = Util.UpdateTunnelStateRegistry(toggleTunnel);
            } catch (Exception e) {
                Logger.LogException(e, String.Format("Tunnel::ToggleTunnel Exception {0}.", toggleTunnel));
            }

            return tunnelState;
        }

        //Get the current state of Kernel Tracer
        public static KERNEL_TRACE_STATE GetKernelTraceState()
        {
            try {
                return ClientRunTimeAdapter.GetKernelTracerSessionState();
            } catch (Exception e) {
                Logger.LogException(e, "Tunnel::GetKernelTraceState.");
            }

            return KERNEL_TRACE_STATE.KERNEL_TRACE_ERROR;
        }

        public static TUNNEL_STATE GetTunnelState()
        {
            // Starts as ERROR so any failure while reading or parsing is reported as neither
            // enabled nor disabled.
            TUNNEL_STATE tunnelState = TUNNEL_STATE.ERROR;
            try {
                // The fetched object is turned into text, lower-cased and parsed as a boolean, so
                // "True" gives ENABLED and "false" gives DISABLED. A null result becomes an empty
                // string, which makes Convert.ToBoolean throw, and the state then stays ERROR.
                tunnelState = Convert.ToBoolean(Convert.ToString(Util.FetchConfigurationFromDeviceProfileRegistry("TunnelState", "true", typeof(Boolean), true)).ToLower()) ?
                              TUNNEL_STATE.ENABLED : TUNNEL_STATE.DISABLED;
                Logger.TraceLog("Tunnel::GetTunnelState state {0}", tunnelState);
            } catch (Exception e) {
                Logger.LogException(e, "Tunnel::GetTunnelState.");
            }

            return tunnelState;
        }

        //To get SAML redirect URL flag
        public static bool GetSAMLRedirectURLFlag()
        {
            try {
                return tunnelClient.SamlAuthHandler.GetSAMLRedirectURLFlag();
            } catch (Exception e) {
                Logger.LogException(e, "Exception occurred while getting SAML redirect URL flag. ");
            }

            // All SAML helpers below swallow and log exceptions; this one reports false when the
            // handler is unavailable.
            return false;
        }

        // To get the SAML redirect URL
        public static string GetSAMLRedirectURL()
        {
            try {
                return tunnelClient.SamlAuthHandler.GetSAMLRedirectURL();
            } catch (Exception e) {
                Logger.LogException(e, "Exception occurred while getting SAML redirect URL.");
            }

            // On failure a single space is returned rather than null or an empty string.
            return " ";
        }

        //To reset SAML redirect URL and flag
        public static bool ResetSAMLRedirectURLandURLFlag()
        {
            try {
                tunnelClient.SamlAuthHandler.ResetSAMLRedirectURLandURLFlag();
                return true;
            } catch (Exception e) {
                Logger.LogException(e, "Exception occurred while reseting the SAML redirect flag.");
            }

            return false;
        }

        public static void OnSamlUIError()
        {
            try {
                tunnelClient.SamlAuthHandler.OnSamlUIError();
            } catch (Exception e) {
                Logger.LogException(e, "Exception occurred OnSAML UI Error.");
            }
        }

        // simple enrollment related function
        public static bool SaveEnrollmentSettings(string serverUrl, string groupId, string emailId, string deviceUdid, string settings)
        {
            bool bResult = false;
            bool liteDbResult = false;
            try {
                var decryptedSettings = ProtectionHelper.DecryptString(configurationManager.GetKey(), settings);
                IStorage databaseHelper = DatabaseHelper.Instance;
                var liteDbHelper = LiteDbHelper.Instance;
                SimpleEnrollmentEntityResponseExt responseExt = new SimpleEnrollmentEntityResponseExt();
                responseExt.groupId = groupId;
                responseExt.deviceUdid = deviceUdid;
                responseExt.serverUrl = serverUrl;
                responseExt.emailId = emailId;
                responseExt.enrollmentEntity = JsonConvert.DeserializeObject<SimpleEnrollmentEntityResponse>(decryptedSettings);

                bResult = databaseHelper.SaveSimpleEnrollmentSettings(responseExt);
                liteDbResult = liteDbHelper.SaveSimpleEnrollmentSettings(responseExt);
                Logger.TraceLog("Tunnel::SaveEnrollmentSettings {0}", bResult);
                Logger.TraceLog("Tunnel::SaveEnrollmentSettings LiteDb {0}", liteDbResult);
            } catch (Exception e)
            {
                Logger.LogException(e, "Tunnel::SaveEnrollmentSettings.");
                bResult = false;
            }
            return bResult;
        }

        public static bool SendMFADatatoServer(string data)
        {
            try {

                // The payload is decrypted with the same key as the enrollment settings before it
                // is passed on. Returning true means only that the callback did not throw.
                TunnelClient.AbstractFlow.Callback_SendMultiAuthDataToServer(ProtectionHelper.DecryptString(configurationManager.GetKey(), data), true);
                return true;

            }
            catch (Exception e)
            {
                Logger.LogException(e, "Exception occurred while sending SAML assertion to server.");
            }
            return false;
        }

        // Fetch enrollment details from Database and array to the Parsed string as per UI requirement
        public static EnrolledDeviceDetails GetEnrollmentDeviceDetails()
        {
            EnrolledDeviceDetails enrolledDeviceDetails = null;
            try {
                UIEnrollmentInfo enrollmentInfo;
                IStorage databaseHelper = DatabaseHelper.Instance;
                enrollmentInfo = databaseHelper.GetEnrollmentInfo();

                enrolledDeviceDetails = new EnrolledDeviceDetails( enrollmentInfo.ServerUrl, enrollmentInfo.GroupId,
                                                                   enrollmentInfo.UserName, enrollmentInfo.LastUpdate);
                Logger.TraceLog("Tunnel::GetEnrollmentDeviceDetails {0}", enrolledDeviceDetails);
            }
            catch (Exception e) {
                Logger.LogException(e, "Tunnel::GetEnrollmentDeviceDetails");
                enrolledDeviceDetails = null;
            }
            return enrolledDeviceDetails;
        }

        //Get DeviceUdid ad return back to the caller
        public static string GetDeviceUdid()
        {
            return Util.GetDeviceUdid();
        }

        //Update the enrollment flag value in registry depending based on input.
        public static bool SetEnrollmentStatus(int status)
        {
            bool bResult = false;
            bool enrollmentStatus = (status == 1);
            try
            {
                bResult = Util.SetEnrollmentStatus(enrollmentStatus);
                Util.SetProfileStatus(false);
                configurationManager.StartConfigFetch();
                Logger.TraceLog("Tunnel::SetEnrollmentStatus {0}", bResult);
            } catch (Exception e) {
                Logger.LogException(e, "Tunnel::SetEnrollmentStatus.");
            }

            return bResult;
        }

        /// <summary>
        /// Unenrolls only when the stored server URL, HMAC and device UDID are all non-empty. The
        /// early return still runs the finally block, so the client is stopped on every path,
        /// whether the unenrollment succeeds, fails or throws.
        /// </summary>
        public static bool UnenrollDevice(int status)
        {
            bool bResult = false;

            try
            {
                IStorage databaseHelper = DatabaseHelper.Instance;
                var liteDbHelper = LiteDbHelper.Instance;
                string serverUrl = databaseHelper.GetServerName();
                string hmac = databaseHelper.GetHmac();
                string deviceUdid = databaseHelper.GetDeviceUdId();

                if (String.IsNullOrEmpty(serverUrl) || String.IsNullOrEmpty(hmac) || String.IsNullOrEmpty(deviceUdid))
                {
                    Logger.DebugLog("UnenrollDevice : invalid server/deviceUdid/hmac.");
                    return bResult;
                }

                bResult = EnrollmentProcessor.UnenrollDevice(DateTime.MinValue, serverUrl, hmac, deviceUdid);

                if (bResult)
                {
                    Logger.ErrorLog("un-enroll device successfull");
                    //delete certificates,delete db
                    CertificateManager.RemoveClientCertificate(databaseHelper.GetClientCertificateEntity(databaseHelper.GetDeviceUdId(), String.Empty));
                    foreach (var certificate in databaseHelper.GetServerCertificateEntity(databaseHelper.GetDeviceUdId(), String.Empty))
                    {
                        CertificateManager.RemoveTunnelServerCertificate(certificate);
                    }

                    // The primary database and LiteDb are both cleared, so neither store keeps the
                    // old enrollment.
                    databaseHelper.DeleteEnrollmentData();
                    liteDbHelper.CleanupDBData();
                }
                else
                {
                    Logger.ErrorLog("Failed to un-enroll device");
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "Tunnel::UnenrollDevice.");
            }
            finally
            {
                tunnelClient.SignalShutDown(false);
                tunnelClient.StopClient(false, false);
            }
            return bResult;
        }

        public static bool GetEnrollmentStatus()
        {
            bool enrolled = false;
            try {
                enrolled = Util.GetEnrollmentStatus();
                Logger.TraceLog("Tunnel::GetEnrollmentStatus {0}", enrolled);
            } catch (Exception e) {
                Logger.LogException(e, "Tunnel::GetEnrollmentStatus.");
            }

            return enrolled;
        }

        /// <summary>
        /// Takes the device UDID from the registry and falls back to the device_id setting when it
        /// is null or whitespace. That UDID is used only by the primary-database branch. Returns
        /// DateTime.MinValue when nothing can be read.
        /// </summary>
        public static DateTime GetLastSyncTime()
        {
            DateTime lastSyncTime = DateTime.MinValue;

            try {
                IStorage databaseHelper = DatabaseHelper.Instance;
                var configuration = Configuration.GetInstance();
                var deviceUdid = RegistryHelper.GetDeviceUdidFromRegistry();
                deviceUdid = string.IsNullOrWhiteSpace(deviceUdid) ? configuration["device_id"] : deviceUdid;
                if (configuration.UseLiteDb())
                {
                    // TryParse sets the output to DateTime.MinValue on failure, so an unparsable
                    // stored time reads the same as having no sync at all.
                    _ = DateTime.TryParse(LiteDbHelper.Instance.GetSyncTime(), out lastSyncTime);
                }
                else
                {
                    lastSyncTime = databaseHelper.GetLastSyncTime(deviceUdid);
                }
                Logger.DebugLog("Tunnel::GetLastSyncTime {0}", lastSyncTime);
            } catch (Exception e) {
                Logger.LogException(e, "Tunnel::GetLastSyncTime.");
            }

            return lastSyncTime;
        }

        //To get connected since timestamp to montior network outage duration.
        public static DateTime GetConnectedSinceUtc()
        {
            // Returns DateTime.MinValue when the service object has not yet created the client.
            return tunnelClient != null ? tunnelClient.ConnectedSinceUtc : DateTime.MinValue;
        }

        /// <summary>
        /// Reads the V2 HMAC from the primary database and returns null if the read throws.
        /// </summary>
        public static string GetHmac()
        {
            try {
                IStorage databaseHelper = DatabaseHelper.Instance;
                return databaseHelper.GetHmacV2();
            } catch (Exception e) {
                Logger.LogException(e, "Tunnel::GetHmac.");
            }

            return null;

        }

        /// <summary>
        /// Writes to LiteDb first and then to the primary database, returning only the primary
        /// result. There is no try block, so a failure in either store reaches the caller.
        /// </summary>
        public static bool StoreHmac(string hmac)
        {
            IStorage databaseHelper = DatabaseHelper.Instance;
            LiteDbHelper.Instance.StoreHmac(hmac);
            return databaseHelper.StoreHmac(hmac);
        }

        public static TUNNEL_CONFIG_STATE GetConfigStatus()
        {
            // Reported when reading the state throws, as well as before configuration has started.
            TUNNEL_CONFIG_STATE configstate = TUNNEL_CONFIG_STATE.VPN_CONFIG_NOT_INITIALIZED;
            try {
                configstate = configurationManager.GetConfigState();
                Logger.TraceLog("Tunnel::GetConfigStatus {0}", configstate);
            } catch (Exception e) {
                Logger.LogException(e, "Tunnel::GetConfigStatus.");
            }
            return configstate;
        }

        public static bool GetExitStatus() {
            bool exitStatus = false;
            try {
                // False unless the configuration manager reports otherwise without throwing.
                exitStatus = configurationManager.GetExitStatus();
            } catch (Exception e) {
                Logger.LogException(e, "Tunnel::GetExitStatus.");
            }
            return exitStatus;
        }

        //To get recent activity data for UI.
        public static RecentActivity GetRecentActivityData()
        {
            return tunnelClient.RecentActivity;
        }

        /// <summary>
        /// For a path containing '%', this first tries to expand the variables in the logged-in
        /// user's environment. It does so by impersonating that user and calling native expansion
        /// with their token, so "%LOCALAPPDATA%\app.exe" resolves to the user's profile rather than
        /// the service account's. If there is no interactive user, impersonation fails or expansion
        /// fails, it falls back to the service process environment. A null path throws, which is
        /// caught and reported as false. Impersonation is always reverted in the finally block.
        /// </summary>
        public static bool IsApplicationExist(string path)
        {
            bool ret = false;
            ImpersonationHelper impersonationHelper = null;
            IntPtr userToken = IntPtr.Zero;
            string expandedPath = path;
            try {
                Logger.DebugLog("IsApplicationExist:: path {0}", path);
                if (path.Contains("%"))
                {
                    if (Util.IsInteractiveUserLoggedIn())
                    {
                        impersonationHelper = new ImpersonationHelper();
                        if (impersonationHelper.ImpersonateLoggedInUser())
                        {
                            userToken = impersonationHelper.ImpersonatedUserToken();
                            Logger.DebugLog("Impersonated successfully");
                            if (path.Contains("%"))
                            {
                                // The builder's capacity of 3000 is passed as the maximum length
                                // the native expansion may write.
                                StringBuilder expandedEnvVariablesPath = new StringBuilder(3000);
                                if (ClientRunTimeAdapter.GetExpandedPath(path, expandedEnvVariablesPath, expandedEnvVariablesPath.Capacity, userToken))
                                {
                                    expandedPath = expandedEnvVariablesPath.ToString();
                                    ret = true;
                                    Logger.DebugLog("expanded path {0}", expandedPath);
                                }
                                else
                                {
                                    ret = false;
                                }
                            }
                        }
                    }
                    // ret doubles as the flag for whether the user-environment expansion
                    // succeeded; it is overwritten with the final existence result below.
                    if (!ret)
                    {
                        expandedPath = System.Environment.ExpandEnvironmentVariables(path);
                        Logger.DebugLog("expanded path {0}", expandedPath);
                    }
                }

                // The path is trimmed so leading or trailing whitespace from the caller does not
                // make File.Exists return false.
                bool isFile = System.IO.File.Exists(expandedPath.Trim());

                if (isFile == true)
                {
                    Logger.ErrorLog("path exists {0}", expandedPath);
                    return true;
                }
                else
                {
                    ret = false;
                    Logger.TraceLog("path won't exists {0}", expandedPath);
                }
            }
            catch (Exception e) {
                Logger.LogException(e, "IsApplicationExist");
            }
            finally
            {
                impersonationHelper?.RevertImpersonation();
            }
            return ret;
        }

        /// <summary>
        /// Console debugging helper: starts the service, blocks until a line is entered, then runs
        /// the normal stop sequence.
        /// </summary>
        internal void TestStartupAndStop(string[] args)
        {
            OnStart(args);
            Console.ReadLine();
            OnStop();
        }

        /// <summary>
        /// The configuration manager sees every session change first. Console or remote connect
        /// switches to device-certificate authentication and restarts enrollment. Logon switches to
        /// user authentication, passes the reconnect result to OnUserLoggedIn and restarts
        /// enrollment. Logoff calls OnUserLogOff. Unlock switches to user authentication and
        /// reloads. Other reasons, such as lock or disconnect, get only the general handler.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Logger.InfoLog("Tunnel:: OnSessionChange event Reason:{0} sessionid: {1}", changeDescription.Reason, changeDescription.SessionId);
            try
            {
                configurationManager.HandleSessionChangeEvent();
                if (changeDescription.Reason == SessionChangeReason.ConsoleConnect ||
                    changeDescription.Reason == SessionChangeReason.RemoteConnect)
                {
                    tunnelClient.UseDeviceCertAuth = true;
                    configurationManager.UpdateConfigurationFromRegistryOnRegistryChanged(true);
                    configurationManager.RestartEnrollmentThread();
                }
                else if (changeDescription.Reason == SessionChangeReason.SessionLogon)
                {
                    Logger.DebugLog("User logged in, start tunnel sessionId {0}", changeDescription.SessionId);
                    tunnelClient.UseDeviceCertAuth = false;
                    configurationManager.UpdateConfigurationFromRegistryOnRegistryChanged(false);
                    // DoReconnectTunnel runs first, and its result is handed to OnUserLoggedIn.
                    configurationManager.OnUserLoggedIn(tunnelClient.DoReconnectTunnel());
                    configurationManager.RestartEnrollmentThread();
                }
                else if (changeDescription.Reason == SessionChangeReason.SessionLogoff)
                {
                    Logger.DebugLog("User logged out, stop tunnel sessionid {0}", changeDescription.SessionId);
                    configurationManager.OnUserLogOff(false);
                }
                else if (changeDescription.Reason == SessionChangeReason.SessionUnlock)
                {
                    tunnelClient.UseDeviceCertAuth = false;
                    configurationManager.UpdateConfigurationFromRegistryOnRegistryChanged(true);
                }

            }
            catch (Exception e)
            {
                Logger.LogException(e, "OnSessionChange:");
            }
        }

        protected override void OnCustomCommand(int command)
        {
            if (command == radiusDialog)
            {
                Logger.DebugLog("Received RadiusDialog command");
                // The path is quoted in the command line so the space in Program Files is not
                // split into separate arguments. The dialog receives the configuration manager's
                // key as its second argument.
                var applicationPath = "C:\\Program Files\\Renvivan\\EvviNo Tunnel\\TunnelUI.exe";
                var commandLine = $"\"{applicationPath}\" RadiusDialog {configurationManager.GetKey()}";
                StartInteractiveProcessTest(applicationPath, commandLine);
            }
        }

        /// <summary>
        /// Returns right after starting the initialization thread, so the service control manager
        /// is not held waiting. A failure to create the thread goes to the Windows event log.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                Logger.InfoLog("Entering OnStart");
                ThreadStart threadStart = new ThreadStart(OnstartInitialization);
                initializationThread = new Thread(threadStart);
                initializationThread.Start();
            }
            catch (Exception ex)
            {
                EventLogger.LogError("OnStart" + ex.Message.ToString());
                EventLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Reports STOP_PENDING with a 100-second wait hint, then signals shutdown, quits the
        /// configuration manager, stops the client, restores the DNS client and backs up the
        /// subkey. That inner sequence has its own catch, so STOPPED is still reported if a step
        /// throws. The IPC channel is unregistered and the initialization thread aborted only after
        /// STOPPED has been sent.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                Logger.InfoLog("Service is going down.");

                var serviceStatus = new ServiceStatus
                {
                    CurrentState = ServiceState.SERVICE_STOP_PENDING,
                    WaitHint = 100000
                };
                SetServiceStatus(ServiceHandle, ref serviceStatus);

                try
                {
                    tunnelClient.SignalShutDown(true);
                    configurationManager.Quit();
                    tunnelClient.StopClient(true,true);
                    Util.RestoreDnsClient();
                    Util.BackupSubKey(false);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "OnStop:");
                }

                serviceStatus.CurrentState = ServiceState.SERVICE_STOPPED ;
                SetServiceStatus(ServiceHandle, ref serviceStatus);


                if (ipcServerChannel != null)
                {
                    ChannelServices.UnregisterChannel(ipcServerChannel);
                }

                if (initializationThread != null && initializationThread.IsAlive)
                {
                    initializationThread.Abort();
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("OnStop" + ex.Message.ToString());
                EventLogger.LogException(ex);
            }
        }

        /// <summary>
        /// System shutdown runs the same stop sequence as a normal stop before the base handling.
        /// </summary>
        protected override void OnShutdown()
        {
            OnStop();
            base.OnShutdown();
        }

        /// <summary>
        /// Only resume-from-suspend triggers work: the sync timer is rescheduled and the client
        /// soft-restarted. Every event is accepted by returning true.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Logger.InfoLog("Entering OnPowerEvent {0}", powerStatus);

            if (powerStatus == PowerBroadcastStatus.ResumeSuspend)
            {
                configurationManager?.ScheduleSyncTimer();
                configurationManager?.SoftRestartClient();
            }
            base.OnPowerEvent(powerStatus);
            return true;
        }

        /// <summary>
        /// Log paths use '/' separators, and the directory is the text before the last one. For
        /// example, "logs/tunnel.log" gives "logs", while "/tunnel.log" gives an empty string and
        /// skips SetACL. A path with no '/' makes Substring(0, -1) throw. That exception is written
        /// to the event log and rethrown, which fails the constructor.
        /// </summary>
        private void InitLogger()
        {
            try
            {
                Logger.Init(false);
                var config = Configuration.GetInstance();

                string logDirectory = config["log_file"];
                logDirectory = logDirectory.Substring(0, logDirectory.LastIndexOf('/'));
                if (!string.IsNullOrEmpty(logDirectory))
                {
                    ClientRunTimeAdapter.SetACL(logDirectory);
                }

                string uilogDirectory = config["ui_log_file"];
                uilogDirectory = uilogDirectory.Substring(0, uilogDirectory.LastIndexOf('/'));
                if (!string.IsNullOrEmpty(uilogDirectory))
                {
                    ClientRunTimeAdapter.SetACL(uilogDirectory);
                }

            }
            catch (Exception e)
            {
                EventLogger.LogException(e);
                throw;
            }
        }

        /// <summary>
        /// Reports START_PENDING and then RUNNING straight away, before the subkey backup,
        /// configuration initialization and channel setup run. The service therefore shows as
        /// running while initialization is still in progress.
        /// </summary>
        private void OnstartInitialization()
        {
            try
            {
                var serviceStatus = new ServiceStatus
                {
                    CurrentState = ServiceState.SERVICE_START_PENDING,
                    WaitHint = 100000
                };
                SetServiceStatus(ServiceHandle, ref serviceStatus);

                serviceStatus.CurrentState = ServiceState.SERVICE_RUNNING;
                SetServiceStatus(ServiceHandle, ref serviceStatus);

                Util.BackupSubKey(true);
                configurationManager.Init();

                if (ipcServerChannel == null)
                {
                    // Removes any existing channel already registered under the name "ipc",
                    // because registering a second channel with the same name throws.
                    IChannel channel = ChannelServices.GetChannel("ipc");
                    if (channel != null)
                        ChannelServices.UnregisterChannel(channel);

                    Hashtable properties = new Hashtable();
                    properties["name"] = "ipc";
                    properties["portName"] = "TunnelClientPort";
                    // Translating the World SID, instead of using a fixed group name, gives the
                    // localized name of the Everyone group, so the authorizedGroup setting admits
                    // every account on any Windows language.
                    NTAccount account = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount;
                    properties.Add("authorizedGroup", account.Value);
                    Logger.InfoLog("OnStart Create a new server ipc channel");
                    try
                    {
                        ipcServerChannel = new IpcServerChannel(properties, null);
                        ChannelServices.RegisterChannel(ipcServerChannel, false);
                        // Singleton mode means one TunnelClientControlInterface instance serves
                        // every client connecting to TunnelClientServiceControl on the
                        // TunnelClientPort port.
                        RemotingConfiguration.RegisterWellKnownServiceType(
                        typeof(TunnelClientControlInterface), "TunnelClientServiceControl",
                        WellKnownObjectMode.Singleton
                        );
                    }
                    catch (SecurityException ex)
                    {
                        Logger.LogException(ex, "OnStart server ipc channel Exception.");
                    }
                }
                Logger.InfoLog("Exit OnStart.");
            }
            catch (Exception ex)
            {
                EventLogger.LogError("OnstartInitialization" + ex.Message.ToString());
                EventLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Gets the active user's token, starts the process in that user's session and waits up to
        /// 20 seconds for it. On timeout the process is terminated with exit code 10; failures are
        /// logged.
        /// </summary>
        private void StartInteractiveProcessTest(string applicationPath, string commandLine)
        {
            Logger.DebugLog("StartInteractiveProcessTest entry");
            try
            {
                ProcessInfo pi = default(ProcessInfo);
                pi.PInfo = new Util.PROCESS_INFORMATION();
                var impersonationHelper = new ImpersonationHelper();
                IntPtr currentUserToken = IntPtr.Zero;
                if (impersonationHelper.GetCurrentUserToken(ref currentUserToken))
                {
                    Logger.DebugLog("StartInteractiveProcessTest::Starting interactive process Path {0}", commandLine);
                    if (ClientRunTimeAdapter.StartInteractiveProcess(currentUserToken, applicationPath, commandLine, ref pi) == ClientRunTimeAdapter.TRUE)
                    {
                        uint waitTime = 20000; //20 seconds 
                        uint waitResult = Win32ApiHelper.WaitForSingleObject(
                                        pi.PInfo.HProcess,
                                        waitTime);

                        switch (waitResult)
                        {
                            // The process handle is signaled
                            case Win32ApiHelper.WAIT_OBJECT_0:
                                Logger.DebugLog("StartInteractiveProcess::Process has exited");
                                break;

                            case Win32ApiHelper.WAIT_TIMEOUT:
                                Logger.DebugLog("StartInteractiveProcess::Process Timed-out");
                                uint exitCode = 10;
                                Win32ApiHelper.TerminateProcess(pi.PInfo.HProcess, exitCode);
                                break;
                        }
                        if (currentUserToken != IntPtr.Zero)
                            Win32ApiHelper.CloseHandle(currentUserToken);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "StartInteractiveProcess");
            }
        }

        /// <summary>
        /// Standard designer disposal: the component container is released only on explicit
        /// disposal, and the base class always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
    }
}
