using EvviNo.Hub.Shared;
using System;
using System.IO;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Various static constants used by the windows PC agent solution
    /// </summary>
    public class CommonConstants : CommonConstantsBase
    {
        /// <summary>
        /// Name of the windows service
        /// </summary>
        public const string WindowsServiceName = "LanvarenService";

        /// <summary>
        /// Display Name of the windows service
        /// </summary>
        public const string WindowsServiceDisplayName = "Lanvaren Service";

        /// <summary>
        /// Name of the windows agent
        /// </summary>
        public const string WindowsAgentName = "EvviNo Intelligent Hub Installer";

        /// <summary>
        /// Name of the IPC service
        /// </summary>
        public const string IpcProcessName = "AwWindowsIpc";

        /// <summary>
        /// Name of the IPC executable
        /// </summary>
        public const string IpcExecutableName = "AwWindowsIpc.exe";

        /// <summary>
        /// Name of the IPC service
        /// </summary>
        public const string ServiceProcessName = "TaskScheduler";

        /// <summary>
        /// Name of the IPC executable
        /// </summary>
        public const string ServiceExecutableName = "TaskScheduler.exe";

        /// <summary>
        /// The name of the windows PC agent IPC process
        /// </summary>
        public const string Win32AgentIpcProcessName = "Win32AgentIPC";

        /// <summary>
        /// The windows PC agent IPC executable name
        /// </summary>
        public const string Win32AgentIpcExecutableName = "Win32AgentIPC.exe";

        /// <summary>
        /// The name of the updater process
        /// </summary>
        public const string UpdaterProcessName = "AW.WinPC.Updater";

        /// <summary>
        /// The name of the updater executable
        /// </summary>
        public const string UpdaterExecutableName = "AW.WinPC.Updater.exe";

        /// <summary>
        /// The name of the ipc server
        /// </summary>
        public const string IpcServerName = "AwWindowsIpcProcessor";

        /// <summary>
        /// The name of the system ipc server
        /// </summary>
        public const string SystemIpcServerName = "TaskSchedulerIpcProcessor";

        /// <summary>
        /// Names used when the component test runner schedules combination scenarios, read from the
        /// environment or settings.
        /// </summary>
        public static class ComponentTestRunnerFlags
        {
            /// <summary>
            /// Environment variable that marks a combination-scenario test run.
            /// </summary>
            public const string TestRunnerEnvName = "WINHUB_COMBINATION_SCENARIO_EXECUTION";
            public const string FlagPrefix = "ComponentTests";
            /// <summary>
            /// Every key below except SwitchUserAction and CombinationScenarioExecuting is the
            /// prefix "ComponentTests" plus a suffix, for example "ComponentTestsScheduleAction".
            /// </summary>
            public const string ScheduleNextScenario = FlagPrefix + "ScheduleNextScenario";
            public const string ScheduleAction = FlagPrefix + "ScheduleAction";
            public const string UserName = FlagPrefix + "ScheduleUserName";
            public const string UserPass = FlagPrefix + "ScheduleUserPwd";
            /// <summary>
            /// Value of the schedule action that asks for a user switch.
            /// </summary>
            public const string SwitchUserAction = "switchuser";

            public const string CombinationScenarioExecuting = "CombinationScenarioExecuting";
        }


        /// <summary>
        /// The name of the certificate winform process
        /// </summary>
        public const string CertificateWinFormProcessName = "CertificateWinForm";

        /// <summary>
        /// The name of the certificate winform executable
        /// </summary>
        public const string CertificateWinFormExecutableName = "CertificateWinForm.exe";

        /// <summary>
        /// The name of the awacm client process
        /// </summary>
        public const string AWACMClientProcessName = "AWACMClient";

        /// <summary>
        /// The name of the awacm client executable
        /// </summary>
        public const string AWACMClientExecutableName = "AWACMClient.exe";

        /// <summary>
        /// The name of the native enrollment process
        /// </summary>
        public const string NativeEnrollmentProcessName = "NativeEnrollment";

        /// <summary>
        /// The name of the native enrollment executable
        /// </summary>
        public const string NativeEnrollmentExecutableName = "NativeEnrollment.exe";

        /// <summary>
        /// The name of the command processor process
        /// </summary>
        public const string CommandProccessorProcessName = "AWProcessCommands";

        /// <summary>
        /// The name of the command processor executable
        /// </summary>
        public const string CommandProccessorExeName = "AWProcessCommands.exe";

        /// <summary>
        /// The powershell Executor86 executable name
        /// </summary>
        public const string PowershellExecutor86ExeName = "AW.ProtectionAgent.PowershellExecutor86.exe";

        /// <summary>
        /// The powershell Executor64 executable name
        /// </summary>
        public const string PowershellExecutor64ExeName = "AW.ProtectionAgent.PowershellExecutor64.exe";

        /// <summary>
        /// The Deem telemetry service name
        /// </summary>
        public const string DeemTelemtryServiceName = "ws1etlm";

        /// <summary>
        /// Display name of the health monitoring service, distinct from its process and executable
        /// names below.
        /// </summary>
        public const string HubHealthMonitoringServiceName = "EvviNo Hub Health Monitoring Service";
        public const string HealthMonitoringProcessName = "EvviNoHubHealthMonitoring";
        public const string HealthMonitoringExeName = "EvviNoHubHealthMonitoring.exe";
        public const string HealthMonitoringDllName = "EvviNoHubHealthMonitoring.dll";
        /// <summary>
        /// Name of the scheduled job that runs health monitoring.
        /// </summary>
        public const string HubHealthMonitoringJobName = "EvviNoHubHealthMonitoringJob";

        /// <summary>
        /// Process name has no extension, as process lookups expect; the exe name is for launching.
        /// </summary>
        public const string AppManagerProcessName = "ApplicationManagerWin32";
        public const string AppManagerExeName = "ApplicationManagerWin32.exe";

        /// <summary>
        /// The same pairing of process name without and executable name with extension holds for
        /// the modern app helper.
        /// </summary>
        public const string AwWin32ModernAppProcessName = "AW.Win32.ModernApp";
        public const string AwWin32ModernAppExecutableName = "AW.Win32.ModernApp.exe";

        /// <summary>
        /// Dependency manifest file extension
        /// </summary>
        public const string DependencyManifestExtension = ".Manifest.json";

        /// <summary>
        /// Manifest file of the agent itself; dependency manifests use DependencyManifestExtension
        /// instead.
        /// </summary>
        public const string AgentManifestFileName = "Agent.Manifest.json";
        /// <summary>
        /// Bundle identifiers distinguish the PC agent, protection agent and general Windows agent
        /// packages; each value must stay exact for lookups to match.
        /// </summary>
        public const string Win32AgentBundleId = "com.lanvaren.windowspcagent";
        public const string ProtectionagentBundleId = "com.lanvaren.windowsprotectionagent";

        /// <summary>
        /// Separate from Win32AgentBundleId; the two identify different packages.
        /// </summary>
        public const string WindowsAgentBundleId = "com.lanvaren.windows.agent";

        /// <summary>
        /// Name of the Hub Ui application
        /// </summary>
        public const string HubUiAppName = "LanvaRenLLC.EvviNoIntelligentHub";

        /// <summary>
        /// Name of the Hub Ui application
        /// </summary>
        public const string HubWinUiAppName = "LanvaRenLLC.EvviNoIntelligentHubWinUI";

        /// <summary>
        /// Gets the path to the local machine ConfigOverride key.
        /// </summary>
        /// <value>The config override path.</value>
        public const string ConfigOverridePath = @"SOFTWARE\LANVAREN\ConfigOverride";

        /// <summary>
        /// ConfigOverride key names.
        /// </summary>
        public static class ConfigOverride
        {
            /// <summary>
            /// Key name for configuring sleep
            /// </summary>
            public const string AutomationSync = nameof(AutomationSync);

            /// <summary>
            /// Names of ConfigOverride registry values; nameof keeps each value equal to its member
            /// name, so renaming a member changes the registry value read.
            /// </summary>
            public const string MaxBlockUpgrades = nameof(MaxBlockUpgrades);

            /// <summary>
            /// Value names under ConfigOverridePath that change alert batching and update timing.
            /// </summary>
            public const string SendAppAlertWithoutBatching = nameof(SendAppAlertWithoutBatching);

            public const string UpdateRandomDelay = nameof(UpdateRandomDelay);
            public const string UpdateRetryDelay = nameof(UpdateRetryDelay);
            public const string UpdateCheckPeriod = nameof(UpdateCheckPeriod);
            public const string ForceUpdate = nameof(ForceUpdate);
            /// <summary>
            /// Value name for the path to a deployment command.
            /// </summary>
            public const string SfdDeployCmdPath = nameof(SfdDeployCmdPath);

            /// <summary>
            /// ConfigOverride key for max upgrade attempts.
            /// </summary>
            public const string MaxUpgradeAttempts = nameof(MaxUpgradeAttempts);

            /// <summary>
            /// ConfigOverride key for the Baseline timeout
            /// </summary>
            public const string BaselineTimeout = nameof(BaselineTimeout);

            /// <summary>
            /// ConfigOverride key for providing a deem installer path in a legacy environment
            /// </summary>
            public const string DeemInstallerPath = nameof(DeemInstallerPath);

            /// <summary>
            /// ConfigOverride key for auto discovery server name
            /// </summary>
            public const string AutoDiscoveryServerName = nameof(AutoDiscoveryServerName);

            /// <summary>
            /// ConfigOverride key for responder
            /// </summary>
            public const string SfdInstallerPath = nameof(SfdInstallerPath);

            /// <summary>
            /// ConfigOverride key for seconds to sleep before starting to user sign in
            /// </summary>
            public const string PauseBeforeSignIn = nameof(PauseBeforeSignIn);

            /// <summary>
            /// ConfigOverride key for seconds to sleep before starting service
            /// </summary>
            public const string PauseBeforeStartup = nameof(PauseBeforeStartup);

            /// <summary>
            /// ConfigOverride key to ignore Update refresh token time interval check
            /// </summary>
            public const string IgnoreUpdateRefreshTokenTimeIntervalCheck = nameof(IgnoreUpdateRefreshTokenTimeIntervalCheck);
        }

        /// <summary>
        /// MockPath
        /// </summary>
        public const string MockPath = @"SOFTWARE\LANVAREN\Mocks";

        /// <summary>
        /// Mock battery
        /// </summary>
        public const string MockBattery = @"SOFTWARE\LANVAREN\Mocks\Battery";

        /// <summary>
        /// Mock Bios
        /// </summary>
        public const string MockBios = @"SOFTWARE\LANVAREN\Mocks\Bios";

        /// <summary>
        /// Mock ComputerSystemProduct
        /// </summary>
        public const string MockComputerSystemProduct = @"SOFTWARE\LANVAREN\Mocks\ComputerSystemProduct";

        /// <summary>
        /// Mock ComputerSystem
        /// </summary>
        public const string MockComputerSystem = @"SOFTWARE\LANVAREN\Mocks\ComputerSystem";

        /// <summary>
        /// Mock DiskDrive
        /// </summary>
        public const string MockDiskDrive = @"SOFTWARE\LANVAREN\Mocks\DiskDrive";

        /// <summary>
        /// Mock EncryptableVolume
        /// </summary>
        public const string MockEncryptableVolume = @"SOFTWARE\LANVAREN\Mocks\EncryptableVolume";

        /// <summary>
        /// Mock NetworkAdapter
        /// </summary>
        public const string MockNetworkAdapter = @"SOFTWARE\LANVAREN\Mocks\NetworkAdapter";

        /// <summary>
        /// Mock NetworkAdapterConfig
        /// </summary>
        public const string MockNetworkAdapterConfig = @"SOFTWARE\LANVAREN\Mocks\NetworkAdapterConfig";

        /// <summary>
        /// Mock OperatingSystem
        /// </summary>
        public const string MockOperatingSystem = @"SOFTWARE\LANVAREN\Mocks\OperatingSystem";

        /// <summary>
        /// Mock PhysicalMemory
        /// </summary>
        public const string MockPhysicalMemory = @"SOFTWARE\LANVAREN\Mocks\PhysicalMemory";

        /// <summary>
        /// Mock Process
        /// </summary>
        public const string MockProcess = @"SOFTWARE\LANVAREN\Mocks\Process";

        /// <summary>
        /// Mock Processor
        /// </summary>
        public const string MockProcessor = @"SOFTWARE\LANVAREN\Mocks\Processor";

        /// <summary>
        /// Mock Product
        /// </summary>
        public const string MockProduct = @"SOFTWARE\LANVAREN\Mocks\Product";

        /// <summary>
        /// Mock Service
        /// </summary>
        public const string MockService = @"SOFTWARE\LANVAREN\Mocks\Service";

        /// <summary>
        /// Mock Tpm
        /// </summary>
        public const string MockTpm = @"SOFTWARE\LANVAREN\Mocks\Tpm";

        /// <summary>
        /// Common client registry flag constants.
        /// </summary>
        public static class Flags
        {
            /// <summary>
            /// Flag for prevent unenroll
            /// </summary>
            public const string PreventUnenroll = nameof(PreventUnenroll);
        }

        /// <summary>
        /// The name of the HubUI publisher hash
        /// </summary>
        public const string HubUiPublisherHash = "htcwkw4rx2gx4";

        /// <summary>
        /// The name of the appx installer exe
        /// </summary>
        public const string AppxInstallerExe = "EvviNo.Hub.Win32Agent.AppXInstaller.exe";

        /// <summary>
        /// The UI package folder
        /// </summary>
        public const string HubUiPackageFolder = @"Resources\Hub.UI.Package\HubWinUi";
        /// <summary>
        /// Older UI package folder, kept beside the WinUI folder under the same Resources parent.
        /// </summary>
        public const string HubLegacyUiPackageFolder = @"Resources\Hub.UI.Package\HubUi";
        /// <summary>
        /// Each package family name is the app name joined to HubUiPublisherHash with an
        /// underscore; if either part changes, these must change too.
        /// </summary>
        public const string HubUiPackageFamilyName = "LanvaRenLLC.EvviNoIntelligentHub_htcwkw4rx2gx4";
        public const string HubWinUiPackageFamilyName = "LanvaRenLLC.EvviNoIntelligentHubWinUI_htcwkw4rx2gx4";

        /// <summary>
        /// UI uri used in launching the UI app
        /// </summary>
        public const string HubUiLaunchUri = "vmwihui:";
        /// <summary>
        /// URI scheme for launching the WinUI app, separate from the older vmwihui scheme.
        /// </summary>
        public const string HubWinUiLaunchUri = "ws1winhub:";
        /// <summary>
        /// Launches the WinUI app straight into conditional access with the partner set in the
        /// query.
        /// </summary>
        public const string ConditionalAccessUri = "ws1winhub://conditionalaccess?partner=google";
        /// <summary>
        /// Database file name of the lite DB.
        /// </summary>
        public const string LiteDbFileName = "hubagent.litedb";

        /// <summary>
        /// Database file name of the Sqlite DB
        /// </summary>
        public const string SqliteDbFileName = "awWindowsAgentProviderDb_Sqlite.sqlite";

        /// <summary>
        /// Hub cache dB file name of the Sqlite DB
        /// </summary>
        public const string SqliteHubCacheFileName = "HubClientDb.sqlite";

        /// <summary>
        /// Database file name of the HubCache lite DB.
        /// </summary>
        public const string LiteDbHubCacheDbFileName = "hubCacheDb.litedb";
        /// <summary>
        /// File path of Hub cache db SQLite DB
        /// </summary>
        public const string SqliteHubCacheDbFile = @"Data\HubClientDb.sqlite";

        /// <summary>
        /// The user identifier
        /// </summary>
        public const string UserIdString = "UserId";

        /// <summary>
        /// The hub Test clientdb
        /// </summary>
        public const string HubTestClientPipeName = "HubTestClientPipe";

        /// <summary>
        /// Command to stop service
        /// </summary>
        public const string StopServiceCommand = "StopService";

        /// <summary>
        /// The retry count for application launch
        /// </summary>
        public const int AppLaunchRetryCount = 3;

        /// <summary>
        /// Retry interval for application launch
        /// </summary>
        public const int AppLaunchRetryIntervalInMilliseconds = 5000;

        /// <summary>
        /// The tunnel client name
        /// </summary>
        public const string TunnelClientPluginName = "TunnelClient";

        /// <summary>
        /// Gets the default  installation path for legacy name.
        /// </summary>
        /// <value>The default agent installation path.</value>
        public const string LegacyTunnelClientExePath = @"C:\Program Files\EvteTo\EvviNo Tunnel";

        /// <summary>
        /// Gets the default  installation path.
        /// </summary>
        /// <value>The default agent installation path.</value>
        public const string TunnelClientExePath = @"C:\Program Files\Renvivan\EvviNo Tunnel";

        /// <summary>
        /// Path for tunnel executable
        /// </summary>
        public const string TunnelClientExeName = @"EvviNoTunnel.exe";

        /// <summary>
        /// Default Agent Install folder name
        /// </summary>
        public const string DefaultAgentInstallFolder = "Lanvaren";

        /// <summary>
        /// The HMAC token request name
        /// </summary>
        public const string HmacTokenRequestName = "RequestHmac";
        /// <summary>
        /// Subject name for Evteto cert
        /// </summary>
        public const string EvtetoCertSignerName = "EvteTo, Inc.";

        /// <summary>
        /// ChunkSize for Dependency download
        /// </summary>
        public const int ChunkSize = 2 * 1024 * 1024;

        /// <summary>
        /// MaxParallelChunkRequests for Dependency download
        /// </summary>
        public const int MaxParallelChunkRequests = 5;

        /// <summary>
        /// Onboarding registry key path
        /// </summary>
        public const string OnboardingRegistryKey = @"SOFTWARE\LanvaRen\Onboarding";

        /// <summary>
        /// Onboarding registry sub key name to identify detail key
        /// </summary>
        public const string OnboardingRegistryDetailSubKey = "Detail";

        /// <summary>
        /// Gets the path to the local machine UEM key.
        /// </summary>
        /// <value>The UEM path.</value>
        public const string UemRegistryKey = @"SOFTWARE\EvteTo, Inc.\EvteTo UEM";

        /// <summary>
        /// Gets the path to the local machine UEM Baselines key.
        /// </summary>
        /// <value>The UEM Baseline source path.</value>
        public const string UemBaselineSourceRegistryKey = UemRegistryKey + @"\Baselines";

        /// <summary>
        /// Value name equal to "Baselines", used together with the baseline registry keys.
        /// </summary>
        public const string Baselines = nameof(Baselines);

        /// <summary>
        /// Gets the path to the local machine Baselines key.
        /// </summary>
        /// <value>The UEM Baseline target path.</value>
        public const string UemBaselineTargetRegistryKey = @"SOFTWARE\LANVAREN\Baselines";

        /// <summary>
        /// Upper limit on nesting depth when copying.
        /// </summary>
        public const int MAXCopyDepth = 5;

        /// <summary>
        /// A 64-bit process (pointer size 8) uses Program Files; a 32-bit one uses Program Files
        /// (x86).
        /// </summary>
        public static string DefaultAgentInstallPath => Path.Combine(IntPtr.Size == 8 ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                                                      : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                                                        DefaultAgentInstallFolder);

        /// <summary>
        /// Path to the system batch config path
        /// </summary>
        public const string BatchConfigPath = @"SOFTWARE\LANVAREN\BatchConfig";

        /// <summary>
        /// Agent Binary files folder
        /// </summary>
        public const string DefaultAgentBinaryFolder = "AgentUI";

        /// <summary>
        /// ConfigOverride key for remote app deployment helper exe
        /// </summary>
        public const string SfdAgent = nameof(SfdAgent);

        /// <summary>
        /// Update parameter specific for image scenario
        /// </summary>
        public static class UpdateParameters
        {
            /// <summary>
            /// Update parameter that marks an update running inside an image scenario.
            /// </summary>
            public const string ImageScenario = "imagescenario";
        }
        /// <summary>
        /// Launch arguments understood by the Hub UI app.
        /// </summary>
        public static class HubUILaunchConstants
        {
            public const string UPGRADE = "UpgradeLaunch";
            public const string SILENTLY = "Silently";
            public const string FULLSCREEN = "FullScreen";
        }

        /// <summary>
        /// Gets the legacy directory name
        /// </summary>
        public const string LegacyDirectoryName = "EvteTo";

        /// <summary>
        /// Gets the EvviNo directory name
        /// </summary>
        public const string EvviNoDirectoryName = "EvviNo";
    }
}
