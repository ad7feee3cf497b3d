/*
 * Exercises the VPNCommon library against an isolated registry, covering configuration defaults
 * and how registry values override them, settings round-trips, DNS client policy backup and
 * restore, string encryption, and the logger's output file and level. All tests share
 * Registry.LocalMachine, so the constructor and Dispose delete the same list of keys, giving each
 * test a clean start and end. Configuration is one shared instance, so tests that change it call
 * Reset in a finally block to hand defaults to the next test.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using VPNCommon;
using Xunit;

namespace TunnelClient.Tests
{
    /// <summary>
    /// Runs against Mono's file registry in the run's own folder (MONO_REGISTRY_PATH, set by
    /// test.sh) and deletes the keys it writes.
    /// </summary>
    public class VPNCommonTests : IDisposable
    {
        /// <summary>
        /// Every subtree a test here may create; the DNS client entry is built the same way the DNS
        /// test builds its policy path, so cleanup removes the rules it adds.
        /// </summary>
        private static readonly string[] WrittenKeys =
        {
            Constants.PARENT_REGISTRY_LOCATION,
            Constants.IPV6_STACK_REGISTRY_LOCATION,
            Constants.DeviceUdidRegistryKeyPath,
            Constants.DNSCLIENT_REGISTRY_LOC + "\\" + Constants.DNSCLIENT_REGISTRY_KEY
        };

        /// <summary>
        /// Parent folder of the file registry, used to check that the registry wrote there and to
        /// place the log file next to it.
        /// </summary>
        private static readonly string RunFolder = Path.GetDirectoryName(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"));

        public VPNCommonTests()
        {
            // Clearing before each test as well as after means keys left by an aborted run cannot
            // change the defaults the tests expect.
            Dispose();
        }

        public void Dispose()
        {
            foreach (var key in WrittenKeys)
            {
                // Passing false for throwOnMissingSubKey makes deleting an absent key a no-op,
                // which is what lets the constructor call Dispose on an empty registry.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void ConfigurationTakesItsDefaultsAndUtilsRegistryReads()
        {
            var config = Configuration.GetInstance();
            try
            {
                // Reset first, since an earlier test in the same process may have left the shared
                // instance altered.
                config.Reset();
                Assert.Equal(Constants.Mdm, config[Configuration.C_CONFIG_MODE]);
                Assert.Equal("0", config[Configuration.C_TCP_V6_STACK_DISABLED_COMPONENT]);
                Assert.Equal(Configuration.WS1_DEFAULT_LOG_FILE, config[Configuration.C_LOG_FILE]);
                Assert.Equal("3", config[Configuration.C_SYSTEM_NETWORK_MODE]);
                Assert.True(config.IsTunVpnMode());
                Assert.False(config.TunnelSyncUrlPresent());
                Assert.Equal(string.Empty, config.GetDeviceUdid());

                // These writes reach the configuration only after the next Reset, which reloads
                // from the registry.
                Util.UpdateRegistryKeyStringValue(Constants.REGISTRY_CONFIGMODE_LOCATION, Constants.CONFIG_MODE, Constants.Stc);
                using (var key = Registry.LocalMachine.CreateSubKey(Constants.IPV6_STACK_REGISTRY_LOCATION))
                {
                    // Stored as a DWord integer, yet the configuration is expected to expose it as
                    // the string "32".
                    key.SetValue(Constants.V6_DISABLED_COMPONENTS_KEY, 32, RegistryValueKind.DWord);
                }
                Util.UpdateRegistryKeyStringValue(Constants.REGISTRY_LOCATION_USER_PROFILE, Constants.REG_TUNNELCONFIGSYNCURL, "https://uem.corp.example/sync");
                Util.UpdateRegistryKeyStringValue(Constants.DeviceUdidRegistryKeyPath, Constants.UdidKeyName, "UDID-REG");
                config.Reset();

                Assert.True(config.IsStcMode());
                Assert.Equal("32", config[Configuration.C_TCP_V6_STACK_DISABLED_COMPONENT]);
                Assert.True(config.TunnelSyncUrlPresent());
                // The UDID is read through Util directly, not through the configuration instance.
                Assert.Equal("UDID-REG", Util.GetDeviceUdid());
                // Confirms the registry writes above landed in the run's own folder.
                Assert.True(Directory.Exists(Path.Combine(RunFolder, "registry")));
            }
            finally
            {
                // Keys are deleted before Reset so the shared configuration reloads defaults
                // rather than this test's values.
                Dispose();
                config.Reset();
            }
        }

        [Fact]
        public void SettingsWrittenToTheRegistryReadBack()
        {
            // The enum is written as an int and read back with typeof(int) and default 0; the test
            // expects the debug level's value, 4.
            Assert.True(Util.UpdateRegistryKeyStringValue(Constants.REGISTRY_LOCATION, Constants.REG_LOGLEVEL, (int)LOG_LEVEL.LOG_LVL_DEBUG));
            Assert.Equal(4, Util.FetchConfigurationFromDeviceProfileRegistry(Constants.REG_LOGLEVEL, 0, typeof(int), false));

            Assert.False(Util.GetEnrollmentStatus());
            Assert.True(Util.SetEnrollmentStatus(true));
            Assert.True(Util.GetEnrollmentStatus());

            // On a clean registry the first false reports ENABLED_TO_DISABLED, so a missing state
            // counts as enabled; repeating false reports NOCHANGE, and the stored false wins over
            // the "true" default.
            Assert.Equal(TUNNEL_STATE.ENABLED_TO_DISABLED, Util.UpdateTunnelStateRegistry(false));
            Assert.Equal(TUNNEL_STATE.NOCHANGE, Util.UpdateTunnelStateRegistry(false));
            Assert.Equal(false, Util.FetchConfigurationFromDeviceProfileRegistry(Constants.REG_TUNNELSTATE, "true", typeof(bool), true));
            Assert.Equal(TUNNEL_STATE.DISABLED_TO_ENABLED, Util.UpdateTunnelStateRegistry(true));

            var dbKey = new byte[] { 1, 2, 3, 250 };
            Assert.True(Util.UpdateDBRegistryKeyBinaryValue(Constants.REGISTRY_DB_KEYS, Constants.DbRegistryKey, dbKey));
            // xUnit compares the arrays element by element, so this checks the bytes survive the
            // binary value round trip.
            Assert.Equal(dbKey, Util.GetDBKeyFromRegistry(Constants.DbRegistryKey));
            Util.UpdateDBRegistryKeyBinaryValue(Constants.REGISTRY_LITEDB_KEYS, Constants.DbRegistryKey, dbKey);
            // The LiteDB key lives under its own path and its reader takes the location as an
            // argument; it returns object, hence the cast.
            Assert.Equal(dbKey, (byte[])Util.GetDBKeyFromRegistryForLiteDB(Constants.DbRegistryKey, Constants.REGISTRY_LITEDB_LOCATION));

            using (var key = Registry.LocalMachine.CreateSubKey(Constants.REGISTRY_LOCATION))
            {
                // The XML is stored as a MultiString, one string per line, and read back with
                // typeof(string[]).
                key.SetValue(Constants.REG_CUSTOMCONGIFURATION, new[] { "<CustomConfiguration>", "<VpnMode>filter</VpnMode>", "</CustomConfiguration>" }, RegistryValueKind.MultiString);
            }
            // A VpnMode of filter is expected to make IsTunVpnMode false.
            Assert.False(Util.DeserializeXmlFromRegistry<CustomConfiguration>(Constants.REGISTRY_LOCATION, Constants.REG_CUSTOMCONGIFURATION, null, typeof(string[]), false, false).IsTunVpnMode);
        }

        [Fact]
        public void WindowsKeysMissingHereGiveDefaults()
        {
            // Only the "OS: " prefix is checked; the IPv6 value is absent here, so the read
            // returns false and sets the out value to zero.
            Assert.StartsWith("OS: ", Util.GetOSDetails());
            Assert.False(Util.GetSystemV6RegistryVal(out var disabledComponents));
            Assert.Equal(0u, disabledComponents);
        }

        [Fact]
        public void DnsClientPolicyIsKeptAndRestored()
        {
            var policy = Constants.DNSCLIENT_REGISTRY_LOC + "\\" + Constants.DNSCLIENT_REGISTRY_KEY;
            // Rule1 is seeded before the backup so the restore has an earlier value to bring back.
            Util.UpdateRegistryKeyStringValue(policy + "\\DnsPolicyConfig\\Rule1", Constants.NRPT_NAME, ".corp.example");

            Util.BackupSubKey(true);
            Util.UpdateRegistryKeyStringValue(policy + "\\DnsPolicyConfig\\Rule1", Constants.NRPT_NAME, ".changed.example");
            Util.UpdateRegistryKeyStringValue(policy + "\\DnsPolicyConfig\\Rule2", Constants.NRPT_NAME, ".added.example");
            // The restore is expected to return Rule1 to its backed-up value and drop Rule2, which
            // was added after the backup.
            Util.RestoreDnsClient();

            Assert.Equal(".corp.example", Util.FetchConfigurationFromRegistry(policy + "\\DnsPolicyConfig\\Rule1", Constants.NRPT_NAME, null, typeof(string), false));
            Assert.Null(Registry.LocalMachine.OpenSubKey(policy + "\\DnsPolicyConfig\\Rule2"));
            // Calling with false is expected to remove the backup copy.
            Util.BackupSubKey(false);
            Assert.Null(Registry.LocalMachine.OpenSubKey(Constants.DNSCLIENT_REGISTRY_LOC_BACKUP + "\\" + Constants.DNSCLIENT_REGISTRY_KEY));
        }

        [Fact]
        public void ProtectedTextOpensWithItsKeyOnly()
        {
            // A fresh GUID key each run; the wrong-key check uses a second, different GUID.
            var key = Guid.NewGuid().ToString();
            var settings = "{\"Status\":\"Success\",\"AWHMACKey\":\"hmac\"}";

            var cipher = ProtectionHelper.EncryptString(key, settings);

            // The field value must not appear in the ciphertext.
            Assert.DoesNotContain("hmac", cipher);
            Assert.Equal(settings, ProtectionHelper.DecryptString(key, cipher));
            // Decrypting with another key must throw CryptographicException instead of returning
            // text.
            Assert.Throws<CryptographicException>(() => ProtectionHelper.DecryptString(Guid.NewGuid().ToString(), cipher));
        }

        [Fact]
        public void LoggerWritesTheConfiguredFileAtTheConfiguredLevel()
        {
            var config = Configuration.GetInstance();
            var logFile = Path.Combine(RunFolder, "logs", "win_tunnel.log");
            var logger = Log4Net.GetLogger();
            try
            {
                // File and level are set before Init so the logger takes them up; the level is
                // stored as the enum's integer in string form.
                config[Configuration.C_LOG_FILE] = logFile;
                config[Configuration.C_LOG_LEVEL] = ((int)LOG_LEVEL.LOG_LVL_INFO).ToString();
                logger.Init(false);

                logger.InfoLog("started {0}", 1);
                // The level is info, so this debug line must not appear in the file.
                logger.DebugLog("not written");
                // With no arguments, braces are expected to be written literally, not treated as
                // format placeholders.
                logger.AlwaysLog("{braces kept}");

                // FileShare.ReadWrite is needed because the logger may still hold the file open
                // for writing.
                using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    var text = reader.ReadToEnd();
                    Assert.Contains("started 1", text);
                    Assert.Contains("{braces kept}", text);
                    Assert.DoesNotContain("not written", text);
                }
            }
            finally
            {
                // Setting the level to none keeps this logger from writing to the file after the
                // test.
                logger.LogLevel = LOG_LEVEL.LOG_LVL_NONE;
                config.Reset();
            }
        }
    }
}
