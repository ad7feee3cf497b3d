/*
 * Exercises two local stores: a SQLite store reached through DatabaseHelper and a LiteDB store
 * reached through LiteDbHelper. The tests save enrollment, HMAC, tunnel configuration and profile
 * endpoint data, read it back, and check that deleting or cleaning up empties both stores.
 * OpenNewStores rebuilds both stores and their registry keys from nothing; TunnelClientTests also
 * calls it. CertificateManagerTests installs a client PFX and a gateway CA certificate into the
 * machine stores and checks that removing them takes them out again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Enrollment.Entity;
using Microsoft.Win32;
using TunnelClient.Entity;
using TunnelClient.Storage;
using TunnelClient.Storage.DBHelper;
using VPNCommon;
using Xunit;

namespace TunnelClient.Tests
{
    /// <summary>
    /// Runs the stores as the service does, through their singletons, in the run's folder: the
    /// working directory, in which the code's Windows data paths are plain file names, and where
    /// test.sh puts HKLM and the DPAPI keys. The first test to run wipes and opens both stores
    /// once; every test then starts from emptied stores.
    /// </summary>
    public class StorageTests
    {
        /// <summary>
        /// The run folder is the folder of the file that MONO_REGISTRY_PATH names. If that variable
        /// is unset, GetDirectoryName returns null and SetCurrentDirectory in the constructor
        /// throws.
        /// </summary>
        internal static readonly string RunFolder = Path.GetDirectoryName(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"));
        /// <summary>
        /// The certificate files for these tests and for CertificateManagerTests are read from
        /// here, beside the test assembly.
        /// </summary>
        internal static readonly string TestData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData");
        /// <summary>
        /// OpenNewStores deletes these paths and Head reads them raw, so they must match the paths
        /// the helpers write to.
        /// </summary>
        private const string SqliteFile = "C:\\Program Files\\Renvivan\\EvviNo Tunnel\\TunnelData\\TunnelDb.sqlite";
        private const string LiteDbFile = "C:\\Program Files\\Renvivan\\EvviNo Tunnel\\TunnelLiteDbData\\TunnelLiteDb.db";
        private const string Udid = "UDID-STORE";
        /// <summary>
        /// Static, so the full reset happens once per process even though xUnit makes a new
        /// instance for each test; xUnit runs a class's tests one at a time, so the flag needs no
        /// lock.
        /// </summary>
        private static bool opened;

        /// <summary>
        /// These are read on every use rather than cached, so they follow the instances that
        /// OpenNewStores replaces.
        /// </summary>
        private static IStorage Sqlite => DatabaseHelper.Instance;
        private static LiteDbHelper Lite => LiteDbHelper.Instance;

        public StorageTests()
        {
            Directory.SetCurrentDirectory(RunFolder);
            if (!opened)
            {
                OpenNewStores();
                opened = true;
            }
            // Emptying both stores before each test keeps rows saved by one test out of the next,
            // while the store files and their keys are kept.
            Sqlite.DeleteEnrollmentData();
            Lite.CleanupDBData();
        }

        internal static void OpenNewStores()
        {
            // The old instances are released before the files and registry keys go, so the InitDB
            // calls below start with no database and no stored key.
            DatabaseHelper.DeleteInstance();
            // LiteDbHelper has no DeleteInstance: a new one forgets the key it read before.
            Lite.CloseDbConnection();
            // Setting the private static field to null makes the next Lite access build a new
            // LiteDbHelper.
            typeof(LiteDbHelper).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // With false, the delete passes when the key is absent, as on the first run;
            // File.Delete likewise does not throw for a missing file.
            Registry.LocalMachine.DeleteSubKeyTree(Constants.REGISTRY_DB_LOCATION, false);
            Registry.LocalMachine.DeleteSubKeyTree(Constants.REGISTRY_LITEDB_LOCATION, false);
            File.Delete(SqliteFile);
            File.Delete(LiteDbFile);
            // The LiteDB log file beside the data file is removed as well: TunnelLiteDb.db becomes
            // TunnelLiteDb-log.db.
            File.Delete(LiteDbFile.Replace(".db", "-log.db"));
            // InitDB then creates new files for both stores and, as the first test checks, new
            // keys in the registry.
            Assert.True(Sqlite.InitDB());
            Assert.True(Lite.InitDB());
        }

        /// <summary>
        /// Builds the same enrollment on every call, so the tests compare the values read back with
        /// these literals and the Udid constant.
        /// </summary>
        private static SimpleEnrollmentEntityResponseExt Enrollment()
        {
            return new SimpleEnrollmentEntityResponseExt
            {
                serverUrl = "uem.corp.example", groupId = "GROUP", emailId = "user@corp.example", deviceUdid = Udid,
                enrollmentEntity = new SimpleEnrollmentEntityResponse { AWHMACKey = "H1", Username = "user", UserId = "7", StatusCode = "0" }
            };
        }

        /// <summary>
        /// Reads up to the first 64 bytes of a store file. FileShare.ReadWrite lets the read happen
        /// while a helper still holds the file open. Any bytes that Read does not fill stay zero.
        /// </summary>
        private static byte[] Head(string file)
        {
            var head = new byte[64];
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Read(head, 0, head.Length);
            }
            return head;
        }

        [Fact]
        public void FirstOpenCreatesEncryptedStoresWithStoredKeysAndLaterOpensReuseThem()
        {
            // Calls OpenNewStores again instead of relying on the constructor's one-time reset, so
            // the keys checked below are the ones this first open made.
            OpenNewStores();

            Assert.NotNull(Util.GetDBKeyFromRegistry(DatabaseHelper.DbRegistryKey));
            Assert.NotNull(Util.GetDBKeyFromRegistryForLiteDB(LiteDbHelper.DbRegistryKey, Constants.REGISTRY_LITEDB_LOCATION));
            Assert.True(Sqlite.SaveSimpleEnrollmentSettings(Enrollment()));
            Assert.True(Lite.SaveSimpleEnrollmentSettings(Enrollment()));
            // A plain SQLite file begins with the text SQLite format, and a plain LiteDB file
            // carries LiteDB in its header. If neither text is in the first 64 bytes, the files
            // were written encrypted.
            Assert.DoesNotContain("SQLite format", Encoding.ASCII.GetString(Head(SqliteFile)));
            Assert.DoesNotContain("LiteDB", Encoding.ASCII.GetString(Head(LiteDbFile)));

            // Only the SQLite singleton is dropped here. The two InitDB calls then have to open
            // the existing files with the keys already stored, and the server names read back show
            // that the saved data still decrypts.
            DatabaseHelper.DeleteInstance();
            Assert.True(Sqlite.InitDB());
            Assert.True(Lite.InitDB());

            Assert.Equal("uem.corp.example", Sqlite.GetServerName());
            Assert.Equal("uem.corp.example", Lite.GetServerName());
        }

        [Fact]
        public void EnrollmentSettingsAndHmacReadBack()
        {
            // The device id is also written to the registry for this test, and the finally block
            // deletes it so other tests do not see it.
            Util.UpdateRegistryKeyStringValue(Constants.DeviceUdidRegistryKeyPath, Constants.UdidKeyName, Udid);
            try
            {
                // The constructor emptied the stores, so no enrollment info exists yet.
                Assert.Null(Sqlite.GetEnrollmentInfo());
                Assert.True(Sqlite.SaveSimpleEnrollmentSettings(Enrollment()));

                var entity = Sqlite.GetSimpleEnrollmentEntity();
                Assert.Equal(new[] { Udid, "GROUP", "user@corp.example", "user", "7" },
                    new[] { entity.deviceUdid, entity.groupId, entity.emailId, entity.enrollmentEntity.Username, entity.enrollmentEntity.UserId });
                var info = Sqlite.GetEnrollmentInfo();
                Assert.Equal(new[] { "uem.corp.example", "GROUP", "user" }, new[] { info.ServerUrl, info.GroupId, info.UserName });
                Assert.Equal(Udid, Sqlite.GetDeviceUdId());
                // GetHmac returns the AWHMACKey saved with the enrollment. StoreHmac below writes
                // a separate value, which GetHmacV2 reads.
                Assert.Equal("H1", Sqlite.GetHmac());

                Assert.True(Sqlite.StoreHmac("H2"));
                Assert.Equal("H2", Sqlite.GetHmacV2());

                Assert.True(Lite.SaveSimpleEnrollmentSettings(Enrollment()));
                Assert.Equal("user", Lite.GetSimpleEnrollmentEntity().enrollmentEntity.Username);
                Assert.Equal(Udid, Lite.GetDeviceUdid());
                Assert.True(Lite.StoreHmac("H2"));
                Assert.Equal("H2", Lite.GetHmac());
                Assert.Equal("uem.corp.example", Lite.GetSimpleEnrollmentEntity().serverUrl);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Constants.DeviceUdidRegistryKeyPath, false);
            }
        }

        [Fact]
        public void TunnelConfigurationPiecesKeepUuidVersionTokensAndSyncTime()
        {
            // The CA certificate's raw bytes go into the gateway as Base64, and the store must
            // give back its thumbprint, as checked below.
            var caCertificate = new X509Certificate2(Path.Combine(TestData, "tunnel-gateway-ca.cer"));
            var gateway = new Gateway
            {
                og_uuid = "OG", uuid = "GW-1", version = "3", host = "gateway.corp.example", port = 443,
                tls_server_certificates = new[] { new TlsServerCertificate { active = true, certificate = Convert.ToBase64String(caCertificate.RawData) } }.ToList()
            };
            // A new GUID as the config uuid means the read-back can only match this save.
            var config = new Entity.Configuration { og_uuid = "OG", uuid = Guid.NewGuid().ToString(), version = "5", sync_interval = 30, domains = new[] { "corp.example" }.ToList() };
            // A fixed time instead of DateTime.Now gives the equality checks below a known value.
            var sync = new DateTime(2024, 5, 6, 7, 8, 9);

            Assert.True(Sqlite.SaveSimpleEnrollmentSettings(Enrollment()));
            Assert.True(Sqlite.SaveGatewayEntity(gateway, Udid));
            Assert.True(Sqlite.SaveDeviceTrafficRuleSet(new DeviceTrafficRuleSet { og_uuid = "OG", uuid = "DTR-1", version = "4", default_action = "BYPASS", tunnel_mode = "PERAPP_TUNNEL" }, Udid));
            Assert.True(Sqlite.SaveConfigurationEntity(config, Udid));
            // Saving an empty token and then JWT checks that the later save replaces the earlier
            // one. E1 then E2 does the same for the etag: GetEtag with false returns E2, and with
            // true, which was never saved, returns an empty string.
            Assert.True(Sqlite.SaveJWTToken(string.Empty, Udid));
            Assert.True(Sqlite.SaveJWTToken("JWT", Udid));
            Assert.True(Sqlite.SaveLastSyncTime(sync, Udid));
            Assert.True(Sqlite.SaveEtag("E1", Udid, false));
            Assert.True(Sqlite.SaveEtag("E2", Udid, false));

            // Each lookup is by og_uuid and device id; an og_uuid that was never saved, OTHER,
            // gives null.
            Assert.Equal("GW-1/3", Sqlite.GetGatewayUuidVersion("OG", Udid).Uuid + "/" + Sqlite.GetGatewayUuidVersion("OG", Udid).Version);
            Assert.Equal("DTR-1/4", Sqlite.GetDtrSetUuidVersion("OG", Udid).Uuid + "/" + Sqlite.GetDtrSetUuidVersion("OG", Udid).Version);
            Assert.Equal(config.uuid + "/5", Sqlite.GetConfigUuidVersion("OG", Udid).Uuid + "/" + Sqlite.GetConfigUuidVersion("OG", Udid).Version);
            Assert.Null(Sqlite.GetConfigUuidVersion("OTHER", Udid));
            Assert.Equal(caCertificate.Thumbprint, Sqlite.GetServerCertificateEntity(Udid, string.Empty).Single().CertificateThumbprint);
            Assert.Equal("JWT", Sqlite.GetDeviceJwtToken(Udid));
            Assert.Equal(sync, Sqlite.GetLastSyncTime(Udid));
            // The sync time saved for the device also shows up as LastUpdate in the enrollment
            // info.
            Assert.Equal(sync, Sqlite.GetEnrollmentInfo().LastUpdate);
            // The sync interval is saved from the configuration's number 30 and read back as the
            // string 30.
            Assert.Equal("30", Sqlite.GetSyncInterval(Udid));
            Assert.Equal("E2", Sqlite.GetEtag(Udid, false));
            Assert.Equal(string.Empty, Sqlite.GetEtag(Udid, true));
        }

        [Fact]
        public void DeleteEnrollmentDataAndCleanupEmptyTheStores()
        {
            // The enrollment status is set in the registry so that the check below can show
            // DeleteEnrollmentData removes it along with the rows.
            Util.UpdateRegistryKeyStringValue(Constants.REGISTRY_LOCATION, DatabaseHelper.ENROLLMENTSTATUS, "true");
            var config = new Entity.Configuration { og_uuid = "OG", uuid = Guid.NewGuid().ToString(), version = "1" };
            Assert.True(Sqlite.SaveSimpleEnrollmentSettings(Enrollment()));
            Assert.True(Sqlite.SaveConfigurationEntity(config, Udid));
            Assert.True(Sqlite.SaveLastSyncTime(DateTime.Now, Udid));
            Assert.True(Lite.SaveSimpleEnrollmentSettings(Enrollment()));
            Assert.True(Lite.SaveSyncTime("now", Udid));

            Assert.True(Sqlite.DeleteEnrollmentData());
            Assert.True(Lite.CleanupDBData());

            Assert.Null(Sqlite.GetSimpleEnrollmentEntity());
            Assert.Null(Sqlite.GetConfigUuidVersion("OG", Udid));
            // A missing sync time reads as DateTime.MinValue, not as null.
            Assert.Equal(DateTime.MinValue, Sqlite.GetLastSyncTime(Udid));
            Assert.Null(Util.FetchConfigurationFromDeviceProfileRegistry(DatabaseHelper.ENROLLMENTSTATUS, null, typeof(string), false));
            Assert.Null(Lite.GetSimpleEnrollmentEntity());
            Assert.Null(Lite.GetSyncTime());
        }

        [Fact]
        public void LiteDbKeepsTheTunnelConfigurationOfTheActiveProfileAndItsLookups()
        {
            Assert.True(Lite.SaveActiveProfile("P-DEV", false, Udid));
            Assert.True(Lite.SaveTunnelConfigurationJson("{\"v\":1}", Udid, "C-1", "OG", false, "PERAPP_TUNNEL", "Device", "gw:443", "P-DEV", false));
            // The second save uses the same config id C-1. Only one entry remains and it holds the
            // second JSON, so a save with an existing id replaces the old entry.
            Assert.True(Lite.SaveTunnelConfigurationJson("{\"v\":2}", Udid, "C-1", "OG", false, "PERAPP_TUNNEL", "Device", "gw:443", "P-DEV", false));
            Assert.True(Lite.SaveSyncTime("2024-05-06 07:08:09", Udid));
            Assert.True(Lite.SaveJWTToken("JWT", Udid));
            Assert.True(Lite.SaveEtag("E1", Udid, false));

            Assert.Equal("P-DEV", Lite.GetActiveProfile(false));
            Assert.Equal("{\"v\":2}", Lite.GetActiveTunnelConfigEntityByUserProfile(false).TunnelConfigJson);
            Assert.Single(Lite.GetAllTunnelConfigs());
            Assert.Equal("2024-05-06 07:08:09", Lite.GetSyncTime());
            Assert.Equal("JWT", Lite.GetJwtToken());
            Assert.Equal("E1", Lite.GetEtag(false));
        }

        [Fact]
        public void LiteDbListsTheProfileEndpointsByFriendlyName()
        {
            Assert.True(Lite.SaveActiveProfile("P-DEV", false, Udid));
            Assert.True(Lite.SaveTunnelConfigurationJson("{}", Udid, "C-1", "OG", false, "PERAPP_TUNNEL", "Device", "gw:443", "P-DEV", false));
            // Three endpoints are saved: the device endpoint, flagged true, and two user endpoints
            // that share the profile id P-USR under different friendly names.
            Assert.True(Lite.SaveProfileEndpointDetails("P-DEV", "Device", "https://uem.corp.example/sync?profile_context=Device", true));
            Assert.True(Lite.SaveProfileEndpointDetails("P-USR", "Sales", "https://uem.corp.example/sync?profile_context=User", false));
            Assert.True(Lite.SaveProfileEndpointDetails("P-USR", "Sales EU", "https://uem.corp.example/sync?profile_context=User", false));

            var names = Lite.GetAllProfileEndpointFriendlyNames();

            // Item1 holds only Device, not the two user endpoints, and Item2 is Device as well.
            Assert.Equal(new[] { "Device" }, names.Item1);
            Assert.Equal("Device", names.Item2);
            // The name lookup ignores case. When two friendly names share a profile id, only the
            // last one saved, Sales EU, finds it; Sales gives null or an empty string.
            Assert.Equal("P-USR", Lite.GetProfileUuidByFriendlyName("sales eu"));
            Assert.Equal(string.Empty, Lite.GetProfileUuidByFriendlyName("Sales") ?? string.Empty);
        }
    }
    /// <summary>
    /// Mono keeps the LocalMachine stores in its machine certificate folder; the test removes what
    /// it installs.
    /// </summary>
    public class CertificateManagerTests
    {
        /// <summary>
        /// Opens the machine store read-only and looks for the thumbprint. Passing false lets
        /// expired or untrusted certificates match too.
        /// </summary>
        private static bool InStore(StoreName name, string thumbprint)
        {
            using (var store = new X509Store(name, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Count > 0;
            }
        }

        [Fact]
        public void PfxAndServerCertificateGoToTheirStoresAndAreRemoved()
        {
            var pfx = File.ReadAllBytes(Path.Combine(StorageTests.TestData, "tunnel-client.pfx"));
            var ca = File.ReadAllBytes(Path.Combine(StorageTests.TestData, "tunnel-gateway-ca.cer"));
            // The thumbprints are read from the files first, so the finally block can remove by
            // thumbprint even if an install or an assertion fails.
            var client = new X509Certificate2(pfx, "test").Thumbprint;
            var server = new X509Certificate2(ca).Thumbprint;
            bool clientRemoved, serverRemoved;
            try
            {
                // The PFX and its password go to Personal, which the check reads as the My store.
                // The CA certificate, with an empty password, goes to TrustedRoot, read as Root.
                CertificateManager.InstallCertAtStoreLocation(new CertificateEntity { CertificateData = Convert.ToBase64String(pfx), CertificatePassword = "test", CertificateStore = CertificateStore.Personal });
                CertificateManager.InstallCertAtStoreLocation(new CertificateEntity { CertificateData = Convert.ToBase64String(ca), CertificatePassword = string.Empty, CertificateStore = CertificateStore.TrustedRoot });

                Assert.True(InStore(StoreName.My, client));
                Assert.True(InStore(StoreName.Root, server));
            }
            finally
            {
                // Both removals run in finally and their results are kept, so nothing is left
                // installed after a failure, and the results are asserted only after cleanup.
                clientRemoved = CertificateManager.RemoveClientCertificate(new CertificateEntity { CertificateThumbprint = client });
                serverRemoved = CertificateManager.RemoveTunnelServerCertificate(new CertificateEntity { CertificateThumbprint = server });
            }

            Assert.True(clientRemoved && serverRemoved);
            Assert.False(InStore(StoreName.My, client));
            Assert.False(InStore(StoreName.Root, server));
        }
    }
}
