/*
 * Keeps the tunnel client's local state in one password-encrypted LiteDB file: enrollment
 * settings, tunnel configurations, profile endpoint details and a key/value lookup collection. A
 * lazily built singleton holds the LiteDatabase, which InitDB opens either by generating a new
 * password and storing it DPAPI-protected in the registry, or by reading and unprotecting the
 * stored one. Most reads take the newest row by UpdateOn, and most lookup values are scoped to the
 * active profile UUID, which is itself a lookup row read through GetActiveProfile. The save
 * methods first read the current value to choose between insert and update. InitDB must open the
 * database before any data call; until then db is null, and those calls end in their catch blocks
 * and return false, null or an empty value.
 */
using System;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

using VPNCommon;
using VPNCommon.FileSystem;

using Enrollment.Entity;
using TunnelClient.Entity;
using TunnelClient.Entity.LiteDb;
using TunnelClient.Entity.LiteDB;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Configuration = VPNCommon.Configuration;

namespace TunnelClient.Storage.DBHelper
{
    /// <summary>
    /// Implements ILiteStorage over a single LiteDatabase held in the db field; because the
    /// constructor is private, the only instance comes from the Instance property.
    /// </summary>
    public class LiteDbHelper : ILiteStorage
    {
        /// <summary>
        /// Guards only the first creation of the singleton in Instance; database calls run without
        /// any lock of their own.
        /// </summary>
        private static readonly object instanceLock = new object();
        private static readonly Log4Net Log = Log4Net.GetLogger();

        /// <summary>
        /// Folder that CreateLitedbDatabaseDirectory makes; the database file beneath it is created
        /// by LiteDB when InitDbConnection first opens filePath.
        /// </summary>
        private const string dataFolder = @"C:\Program Files\Renvivan\EvviNo Tunnel\TunnelLiteDbData";
        private const string filePath = @"C:\Program Files\Renvivan\EvviNo Tunnel\TunnelLiteDbData\TunnelLiteDb.db";
        private static LiteDbHelper instance;
        /// <summary>
        /// Open database set by InitDbConnection and disposed by CloseDbConnection; it is null
        /// until a connection has been built, so every data method depends on InitDB having run
        /// first.
        /// </summary>
        private LiteDatabase db;
        /// <summary>
        /// ASCII bytes of the unprotected password, cached by GetDecryptedDatabaseKey so that later
        /// calls skip the registry read and the DPAPI call.
        /// </summary>
        private byte[] decryptedDatabaseKey;
        /// <summary>
        /// DPAPI-protected password as last read from the registry; GetDecryptedDatabaseKey fills
        /// it, and EncryptedKey exposes it.
        /// </summary>
        private byte[] encryptedDatabaseKey;
        /// <summary>
        /// File-system access for the folder and file checks; Instance always passes a new
        /// FileSystemWrapper.
        /// </summary>
        private IFileSystemWrapper fWrapper;

        /// <summary>
        /// The getter returns the stored array itself, and the setter keeps the caller's array, so
        /// both sides share one array instance.
        /// </summary>
        public byte[] EncryptedKey { 
            get
            {
                return encryptedDatabaseKey;
            }
            set
            {
                encryptedDatabaseKey = value;
            }
        }

        //Tables
        private const string TunnelConfigTableName = "TunnelConfiguration";
        /// <summary>
        /// Collection names passed to GetCollection; changing one points the code at a new, empty
        /// collection and leaves the existing rows unread.
        /// </summary>
        private const string EnrollmentSettingsTableName = "EnrollmentSettings";
        private const string LookupConfigurationTableName = "LookupConfigurationSettings";
        private const string ProfileEndpointDetailsSettingsTableName = "ProfileEndpointDetailsSettings";

        // Keys
        private const string JwtToken = "JwtToken";
        /// <summary>
        /// Values stored in LookupConfigurationEntity.Key, which the lookups compare ignoring case.
        /// The user-profile etag uses the literal "UserEtag" instead of Etag, and certificate
        /// mappings use the profile UUID itself as the key.
        /// </summary>
        private const string Etag = "Etag";
        private const string SyncTime = "SyncTime";
        private const string ActiveDeviceProfile = "ActiveDeviceProfile";
        private const string ActiveUserProfile = "ActiveUserProfile";
        private const string ActiveDeviceTunnelConfig = "ActiveDeviceTunnelConfig";
        private const string ActiveUserTunnelConfig = "ActiveUserTunnelConfig";
        private const string AwcmUrl = "AwcmUrl";
        private const string AwcmPort = "AwcmPort";

        /// <summary>
        /// Registry value name for the protected password: SetupDatabaseKey writes it,
        /// GetSecureKeyValue reads it, and InitDB treats its absence as a first run.
        /// </summary>
        public const string DbRegistryKey = "TunnelSecure";

        /// <summary>
        /// Private, so code outside the class can only reach the helper through Instance.
        /// </summary>
        private LiteDbHelper(IFileSystemWrapper wrapper)
        {
            fWrapper = wrapper;
        }

        /// <summary>
        /// Double-checked lazy creation: after the first build, the outer null test skips the lock,
        /// and the inner test stops two threads that both passed the outer test from each building
        /// a helper.
        /// </summary>
        public static LiteDbHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (instanceLock)
                    {
                        if (instance == null)
                        {
                            instance = new LiteDbHelper(new FileSystemWrapper());
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Builds the LiteDatabase for the file with the given password and stores it in db. Shared
        /// mode makes LiteDB open and close the file around each operation, so other processes can
        /// use the file between calls. A true result only means the constructor returned without
        /// throwing.
        /// </summary>
        public bool InitDbConnection(string passWord)
        {
            bool status = false;

            try
            {
                ConnectionString connStr = new ConnectionString() { Password = passWord, Filename = filePath, Connection = ConnectionType.Shared };
                db = new LiteDatabase(connStr);
                status = true;
            }
            catch (Exception e)
            {
                // When the constructor throws, the assignment never happens, so db still holds
                // whatever it held before this call, and that earlier connection, if any, is what
                // gets disposed here.
                db?.Dispose();
                status = false;
                Log.LogException(e, "InitLiteDbConnection");
            }

            return status;
        }

        /// <summary>
        /// Copies data from the SQLite-based DatabaseHelper into LiteDB, but only items that LiteDB
        /// does not have yet: first the newest enrollment settings, then the device JWT token. A
        /// second run skips anything already present.
        /// </summary>
        public void MigrateSqlToLite()
        {
            Configuration config = Configuration.GetInstance();

            try
            {
                IStorage databaseHelper = DatabaseHelper.Instance;

                if (GetSimpleEnrollmentEntity() == null)
                {
                    SimpleEnrollmentEntityResponseExt simpleEntity = databaseHelper.GetSimpleEnrollmentEntity();

                    if (simpleEntity != null)
                    {
                        SaveSimpleEnrollmentSettings(simpleEntity);
                    }
                }

                // The UDID comes from the SQLite store, not from LiteDB; it is used both to find
                // the old token and as the DeviceUdid written with the new lookup row.
                string deviceUdid = databaseHelper.GetDeviceUdId();
                // GetJwtToken is scoped to the active profile. If no active profile has been saved
                // yet, this check finds nothing and SaveJWTToken does not store the token yet.
                if (string.IsNullOrEmpty(GetJwtToken()))
                {
                    string jwtToken = databaseHelper.GetDeviceJwtToken(deviceUdid);

                    if(!string.IsNullOrEmpty(jwtToken))
                    {
                        SaveJWTToken(jwtToken, deviceUdid);
                    }
                }

                Log.DebugLog("MigrateSqlToLite Completed.");
            }
            catch (Exception e)
            {
                // A failure in either step skips the rest and is only logged; with no return
                // value, callers cannot tell a partial copy from a full one.
                Log.LogException(e, "MigrateSqlToLite");
            }
        }


        #region DB Setup

        /// <summary>
        /// Startup order: make sure the folder exists, then either create and store a new key (no
        /// registry value yet) or open the database with the stored key. On the existing-key path
        /// the return value is the InitDbConnection result.
        /// </summary>
        public bool InitDB()
        {
            bool status = false;

            try
            {
                // Its return value is ignored here; the call only makes sure the folder exists
                // before LiteDB writes the file.
                CreateLitedbDatabaseDirectory();

                // The registry value, not the file on disk, decides the path: with no stored key,
                // a new password is generated even if a database file already exists.
                if (GetSecureKeyValue(DbRegistryKey) == null)
                {
                    if (SetupDatabaseKey())
                    {
                        status = true;
                        Log.DebugLog("setkey successfully done.");
                    }
                }
                else
                {
                    Log.DebugLog("DB exit Initialize connection");
                    // When the key cannot be decrypted, this passes an empty string as the
                    // password, and the InitDbConnection result becomes the return value.
                    status = InitDbConnection(GetDecryptedDatabaseKey());
                }
            }
            catch (Exception e)
            {
                Log.LogException(e, "InitDB");
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Returns true only when the folder already existed and the database file is inside it.
        /// Creating the folder, finding the folder without the file, or an exception all return
        /// false. Example: on a machine with no folder, the folder is created and the result is
        /// false.
        /// </summary>
        public bool CreateLitedbDatabaseDirectory()
        {
            bool status = false;

            try
            {
                Log.DebugLog("IsLitedbDatabaseExists");

                if (!fWrapper.IsDirectoryExists(dataFolder))
                {
                    Log.DebugLog("Create Litedbdata directory");
                    fWrapper.CreateDirectory(dataFolder);
                }
                else if (fWrapper.IsFileExists(filePath))
                {
                    status = true;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e, "IsLitedbDatabaseExists");
            }

            return status;
        }

        /// <summary>
        /// Returns the cached password if there is one. Otherwise it reads the protected bytes from
        /// the registry and unprotects them, but only when running as the System account. A
        /// non-System caller, a missing registry value or a failed unprotect each give
        /// string.Empty.
        /// </summary>
        public string GetDecryptedDatabaseKey()
        {
            string decryptedKey = string.Empty;

            try
            {
                if (decryptedDatabaseKey != null && decryptedDatabaseKey.Length > 0)
                {
                    return ASCIIEncoding.ASCII.GetString(decryptedDatabaseKey);
                }

                byte[] encryptedKey = GetSecureKeyValue(DbRegistryKey);

                if (encryptedKey != null)
                {
                    // Recorded before the account check, so EncryptedKey reflects the registry
                    // value after any call that found one, even from a non-System process.
                    EncryptedKey = encryptedKey;
                    WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();

                    if (windowsIdentity.IsSystem)
                    {
                        Log.DebugLog("System Process is accessing database key.");
                        // CurrentUser scope ties the protected bytes to the account that protected
                        // them. SetupDatabaseKey protects with the same scope, so this succeeds
                        // for the account that ran the setup.
                        decryptedDatabaseKey = ProtectedData.Unprotect(encryptedKey, null, DataProtectionScope.CurrentUser);
                        decryptedKey = ASCIIEncoding.ASCII.GetString(decryptedDatabaseKey);
                    }
                    else
                    {
                        Log.DebugLog("User Process is accessing database.");
                    }

                    // A non-System caller reaches this return with decryptedKey still empty, and
                    // nothing is cached, so the next call reads the registry again.
                    return decryptedKey;
                }
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "Failed to Decrypt Database Key.");
                return decryptedKey;
            }
            return decryptedKey;
        }

        /// <summary>
        /// Disposes the connection but leaves db pointing at the disposed object; a null db counts
        /// as success. Only a new InitDbConnection call replaces it.
        /// </summary>
        public bool CloseDbConnection()
        {
            bool status = false;

            try
            {
                db?.Dispose();
                status = true;
            }
            catch (Exception e)
            {
                Log.LogException(e, "CloseLiteDbConnection");
            }

            return status;
        }
        /// <summary>
        /// Builds the password from 64 cryptographically random bytes encoded as Base64 and
        /// returned as ASCII bytes. 64 bytes make 22 Base64 groups of four characters, so the
        /// result is 88 bytes ending in two '=' padding characters. On an exception it returns an
        /// empty array.
        /// </summary>
        public byte[] GenerateDbPassword()
        {
            try
            {
                byte[] bytes = new byte[64];
                using (RNGCryptoServiceProvider prov = new RNGCryptoServiceProvider())
                {
                    prov.GetBytes(bytes);
                }

                // Base64 output is pure ASCII, so this ASCII encode and the ASCII decodes in
                // SetupDatabaseKey and GetDecryptedDatabaseKey round-trip without loss.
                return ASCIIEncoding.ASCII.GetBytes(Convert.ToBase64String(bytes));
            }
            catch (Exception e)
            {
                Log.LogException(e, "GenerateDbPassword");
                return ASCIIEncoding.ASCII.GetBytes(string.Empty);
            }
        }

        /// <summary>
        /// Generates a password and opens the database with it; only when that open reports success
        /// is the password protected and written to the registry, so a key stored here always
        /// follows a successful connection.
        /// </summary>
        public bool SetupDatabaseKey()
        {
            try
            {
                byte[] dbKey = GenerateDbPassword();
                // The same bytes serve as the LiteDB password string and as the DPAPI input, so
                // the registry holds exactly the password LiteDB received.
                string password = ASCIIEncoding.ASCII.GetString(dbKey);

                if (InitDbConnection(password))
                {
                    dbKey = ProtectedData.Protect(dbKey, null, DataProtectionScope.CurrentUser);
                    Util.UpdateDBRegistryKeyBinaryValue("LiteDBKey", DbRegistryKey, dbKey);
                    Log.InfoLog("Tunnel DB password set.");
                }

                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the open file under newPassword. The registry copy and the cached
        /// decryptedDatabaseKey are left as they were, so unless the caller also stores the new
        /// password, the next InitDB opens with the old one.
        /// </summary>
        public bool ChangeDatabasePassword(string newPassword)
        {
            try
            {
                db.Rebuild(new LiteDB.Engine.RebuildOptions() { Password = newPassword });
                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp);
                return false;
            }
        }

        /// <summary>
        /// Reads the named value from a fixed registry path. Any exception is logged and yields
        /// null, including the cast failing when the stored value is not a byte array. InitDB
        /// treats null as "no key yet".
        /// </summary>
        public byte[] GetSecureKeyValue(string registryKey)
        {
            byte[] dbKey = null;

            try
            {
                dbKey = (byte[])Util.GetDBKeyFromRegistryForLiteDB(registryKey, @"SOFTWARE\EvviNo Tunnel\Tunnel\LiteDBKey");
            }
            catch (Exception e)
            {
                Log.LogException(e, string.Format("Fetching Database value for key [{0}] failed.", registryKey));
            }
            return dbKey;
        }
        #endregion // DB Setup

        /// <summary>
        /// Inserts a configuration row when the active profile of this kind has none; otherwise
        /// updates the row whose ProfileUuid equals the profileUuid argument. The existence test
        /// uses the stored active profile, but the update uses the argument, so both must name the
        /// same profile or Update finds no row and returns false.
        /// </summary>
        public bool SaveTunnelConfigurationJson(string response, string deviceUdid, string configUuid, string ogUuid, bool userProfile, string tunnelMode, string connectionName, string server, string profileUuid, bool userProfileEnabled)
        {
             try
            {
                if (GetActiveTunnelConfigEntityByUserProfile(userProfile) == null) // Profile configuration not found
                {
                    TunnelConfigurationEntity entity = new TunnelConfigurationEntity();
                    entity.TunnelConfigJson = response;
                    entity.DeviceUdid = deviceUdid;
                    entity.ConfigUuid = configUuid;
                    entity.FriendlyName = connectionName;
                    entity.Server = server;
                    entity.UserProfile = userProfile;
                    entity.UserProfileEnabled = userProfileEnabled;
                    entity.TunnelMode = tunnelMode;
                    entity.OgUuid = ogUuid;
                    entity.IsActive = true;
                    entity.ProfileUuid = profileUuid;
                    entity.UpdateOn = DateTime.UtcNow;
                    entity.CreatedOn = DateTime.UtcNow;

                    return Create(entity);
                }

                // CreatedOn is left unset on this path; Update copies neither CreatedOn nor
                // IsActive, so the stored row keeps its original creation time and active flag.
                TunnelConfigurationEntity updateEntity = new TunnelConfigurationEntity();
                updateEntity.TunnelConfigJson = response;
                updateEntity.DeviceUdid = deviceUdid;
                updateEntity.ConfigUuid = configUuid;
                updateEntity.FriendlyName = connectionName;
                updateEntity.Server = server;
                updateEntity.UserProfile = userProfile;
                updateEntity.UserProfileEnabled = userProfileEnabled;
                updateEntity.TunnelMode = tunnelMode;
                updateEntity.OgUuid = ogUuid;
                updateEntity.IsActive = true;
                updateEntity.ProfileUuid = profileUuid;
                updateEntity.UpdateOn = DateTime.UtcNow;

                return Update(updateEntity);

            }
            catch (Exception exp)
            {
                Log.LogException(exp, "SaveTunnelConfigurationJson failed");
                return false; 
            }
        }

        /// <summary>
        /// Inserts the row, then ensures the five indexes. LiteDB's EnsureIndex leaves an existing
        /// index unchanged, so calls after the first insert do not rebuild them.
        /// </summary>
        public bool Create(TunnelConfigurationEntity model)
        {
            try
            {
                ILiteCollection<TunnelConfigurationEntity> col = db.GetCollection<TunnelConfigurationEntity>(TunnelConfigTableName);
                col.Insert(model);

                col.EnsureIndex(x => x.UserProfile);
                col.EnsureIndex(x => x.TunnelMode);
                col.EnsureIndex(x => x.FriendlyName);
                col.EnsureIndex(x => x.Server);
                col.EnsureIndex(x => x.DeviceUdid);
                Log.DebugLog("Created Tunnel Configuration entity successfully");

                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "Create TunnelConfigTableName failed");
                return false;
            }
        }

        /// <summary>
        /// Finds the stored row by model.ProfileUuid, copies the editable fields onto it and writes
        /// it back, keeping its Id, CreatedOn and IsActive. With no matching row, FindOne returns
        /// null and the first assignment throws, which ends in the catch and returns false.
        /// </summary>
        public bool Update(TunnelConfigurationEntity model)
        {
            try
            {
                ILiteCollection<TunnelConfigurationEntity> col = db.GetCollection<TunnelConfigurationEntity>(TunnelConfigTableName);
                TunnelConfigurationEntity entity = col.FindOne(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(model.ProfileUuid));

                entity.TunnelConfigJson = model.TunnelConfigJson;
                entity.DeviceUdid = model.DeviceUdid;
                entity.ConfigUuid = model.ConfigUuid;
                entity.FriendlyName = model.FriendlyName;
                entity.Server = model.Server;
                entity.UserProfile = model.UserProfile;
                entity.TunnelMode = model.TunnelMode;
                entity.UserProfileEnabled = model.UserProfileEnabled;
                entity.OgUuid = model.OgUuid;
                entity.ProfileUuid= model.ProfileUuid;
                entity.UpdateOn= model.UpdateOn;

                // The bool from Update is not checked; the method reports true once the call
                // returns.
                col.Update(entity);

                Log.DebugLog("Update Tunnel Configuration entity successfully");

                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "Update TunnelConfigTableName failed");
                return false;
            }
        }

        /// <summary>
        /// Returns every stored configuration: an empty list when there are none, or null after an
        /// exception, so callers must handle both.
        /// </summary>
        public List<TunnelConfigurationEntity> GetAllTunnelConfigs()
        {
            try
            {
                ILiteCollection<TunnelConfigurationEntity> col = db.GetCollection<TunnelConfigurationEntity>(TunnelConfigTableName);
                return col.FindAll()?.ToList();
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetAllTunnelConfigs failed");
                return null;
            }
        }

        /// <summary>
        /// Same contract as GetAllTunnelConfigs: an empty list for no rows, null after an
        /// exception.
        /// </summary>
        public List<ProfileEndpointDetailsEntity> GetAllProfileEndpointDetails()
        {
            try
            {
                ILiteCollection<ProfileEndpointDetailsEntity> col = db.GetCollection<ProfileEndpointDetailsEntity>(ProfileEndpointDetailsSettingsTableName);
                return col.FindAll()?.ToList();
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetAllProfileEndpointDetails failed");
                return null;
            }
        }

        /// <summary>
        /// Returns all lookup rows of every key and profile, unfiltered; same empty-list or null
        /// contract as the other GetAll methods.
        /// </summary>
        public List<LookupConfigurationEntity> GetAllLookupConfigurationEntities()
        {
            try
            {
                ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                return col.FindAll()?.ToList();
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetAllLookupConfigurationEntities failed");
                return null;
            }
        }

        /// <summary>
        /// Takes ServerUrl from the most recently updated enrollment row. With no rows, the
        /// null-conditional chain yields null, which overwrites the initial string.Empty, so
        /// callers see null rather than an empty string.
        /// </summary>
        public string GetServerName()
        {
            string serverName = string.Empty;

            try
            {
                ILiteCollection<EnrollmentSettingsEntity> col = db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName);
		        serverName = col.FindAll()?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.ServerUrl;
                Log.DebugLog("GetServerName successful [[{0}]]", serverName);

                return serverName;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetServerName");
                serverName = string.Empty;
            }
            return serverName;
        }
        /// <summary>
        /// Same newest-row rule as GetServerName. StoreHmac compares against this value, so the
        /// comparison uses the latest row of the whole collection, whatever its device UDID.
        /// </summary>
        public string GetHmac()
        {
            string hmac = string.Empty;

            try
            {
                ILiteCollection<EnrollmentSettingsEntity> col = db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName);
		        hmac = col.FindAll()?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.AWHMACKey;
                Log.DebugLog("GetHmac successfully. Is empty [[{0}]]", string.IsNullOrEmpty(hmac));

                return hmac;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetHmac");
                hmac = string.Empty;
            }
            return hmac;
        }

        /// <summary>
        /// Newest enrollment row's DeviceUdid, or null when the collection is empty.
        /// </summary>
        public string GetDeviceUdid()
        {
            string deviceUdid = string.Empty;

            try
            {
                ILiteCollection<EnrollmentSettingsEntity> col = db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName);
		        deviceUdid = col.FindAll()?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.DeviceUdid;
                Log.DebugLog("GetDeviceUdid successfully. Is non-empty [[{0}]]", !string.IsNullOrEmpty(deviceUdid));

                return deviceUdid;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetDeviceUdid");
                deviceUdid = string.Empty;
            }
            return deviceUdid;
        }

        /// <summary>
        /// Rebuilds the nested response shape from the newest flat enrollment row: device, server,
        /// group and email go on the outer object, and the key, user, status and token fields go on
        /// enrollmentEntity. It mirrors SaveSimpleEnrollmentSettings, and MigrateSqlToLite treats
        /// null from here as "nothing copied yet".
        /// </summary>
        public SimpleEnrollmentEntityResponseExt GetSimpleEnrollmentEntity()
        {
            SimpleEnrollmentEntityResponseExt entity = null;

            try
            {
                ILiteCollection<EnrollmentSettingsEntity> col = db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName);
                var enrollmentSettingsEntity = col.FindAll()?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault();

                if (enrollmentSettingsEntity == null)
                {
                    Log.DebugLog("GetSimpleEnrollmentEntity is null");
                    return null;
                }

                entity = new SimpleEnrollmentEntityResponseExt();
                entity.enrollmentEntity = new SimpleEnrollmentEntityResponse();
                entity.deviceUdid = enrollmentSettingsEntity.DeviceUdid;
                entity.serverUrl = enrollmentSettingsEntity.ServerUrl;
                entity.groupId = enrollmentSettingsEntity.GroupId;
                entity.emailId = enrollmentSettingsEntity.EmailId;
                entity.enrollmentEntity.AWHMACKey = enrollmentSettingsEntity.AWHMACKey;
                entity.enrollmentEntity.UserId = enrollmentSettingsEntity.UserId;
                entity.enrollmentEntity.Username = enrollmentSettingsEntity.UserName;
                entity.enrollmentEntity.StatusCode = enrollmentSettingsEntity.StatusCode;
                entity.enrollmentEntity.AWAuthenticationToken = enrollmentSettingsEntity.AWAuthenticationToken;

                Log.DebugLog("GetSimpleEnrollmentEntity. Is non-empty [[{0}]]", entity != null);
                return entity;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "LiteGetSimpleEnrollmentEntity");
                entity = null;
            }

            return entity;
        }

        /// <summary>
        /// Matches DeviceUdid ignoring case and returns the newest such row, or null. Rows with an
        /// empty DeviceUdid are excluded before the comparison.
        /// </summary>
        public EnrollmentSettingsEntity GetSimpleEnrollmentEntityByDeviceUdid(string deviceUdid)
        {
            EnrollmentSettingsEntity entity = null;

            try
            {
                ILiteCollection<EnrollmentSettingsEntity> col = db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName);

                return col.Find(x => !string.IsNullOrEmpty(x.DeviceUdid) && x.DeviceUdid.Equals(deviceUdid, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault();

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "LiteGetSimpleEnrollmentEntity");
                entity = null;
            }

            return entity;
        }

        /// <summary>
        /// Writes the HMAC key into this device's enrollment row. The UDID comes from the registry,
        /// with config["device_id"] as the fallback when that is blank. An empty hmac or UDID
        /// returns false. A value equal, ignoring case, to the newest stored key returns true
        /// without writing. Otherwise it updates the device's row or creates a minimal one.
        /// </summary>
        public bool StoreHmac(string hmac)
        {
            try
            {
                if (string.IsNullOrEmpty(hmac))
                {
                    Log.DebugLog("StoreHmac Hmac is empty");
                    return false;
                }

                Configuration config = Configuration.GetInstance();
                string deviceUdid = RegistryHelper.GetDeviceUdidFromRegistry();
                deviceUdid = string.IsNullOrWhiteSpace(deviceUdid) ? config["device_id"] : deviceUdid;

                // This is the newest row of the whole collection, not necessarily this device's,
                // so a match returns true even when this device's own row holds a different key.
                string existingHmac = GetHmac();

                if (string.IsNullOrEmpty(deviceUdid))
                {
                    Log.DebugLog("Tunnel::StoreHmac deviceUdid is empty");
                    return false;
                }
                else if (!string.IsNullOrEmpty(existingHmac) && hmac.Equals(existingHmac, StringComparison.OrdinalIgnoreCase))
                {
                    Log.DebugLog("Tunnel::Hmac already updated");
                    return true;
                }

                //StoreHmac
                EnrollmentSettingsEntity existingEntity = GetSimpleEnrollmentEntityByDeviceUdid(deviceUdid);
                if (existingEntity != null)
                {
                    existingEntity.AWHMACKey = hmac;
                    existingEntity.UpdateOn = DateTime.UtcNow;
                    // Only AWHMACKey and UpdateOn change. Bumping UpdateOn makes this row the
                    // newest, so GetHmac, GetServerName and the other newest-row readers pick it
                    // up next.
                    bool updated = db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName).Update(existingEntity);
                    Log.DebugLog("Hmac stored in litedb [[{0}]]", updated);
                    return true;
                }

                // The new row carries only the HMAC key, the UDID and two fixed placeholder
                // strings; the user, token and status fields stay at their defaults.
                SimpleEnrollmentEntityResponseExt entity = new SimpleEnrollmentEntityResponseExt();
                entity.groupId = "dummyServerUrl";
                entity.serverUrl = "dummyGroupId";
                entity.enrollmentEntity = new SimpleEnrollmentEntityResponse();
                entity.enrollmentEntity.AWHMACKey = hmac;
                entity.deviceUdid = deviceUdid;

                // The result of the save is only logged; the method returns true either way, as it
                // also does after the update above.
                bool status = SaveSimpleEnrollmentSettings(entity);

                Log.DebugLog("Hmac stored in litedb [[{0}]]", status);

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions here are logged at debug level through DebugLog rather than through
                // LogException as elsewhere, and the method falls through to false.
                Log.DebugLog("StoreHmac [{0}]", ex);
            }

            return false;
        }

        /// <summary>
        /// Upserts by device UDID: inserts when GetSimpleEnrollmentEntityByDeviceUdid finds
        /// nothing, otherwise overwrites the matching row. Both paths stamp UpdateOn with the
        /// current time, making the row the newest for the readers above. A null enrollmentEntity
        /// throws on first use, and the method returns false.
        /// </summary>
        public bool SaveSimpleEnrollmentSettings(SimpleEnrollmentEntityResponseExt entity)
        {
            try
            {
                Log.DebugLog("SaveSimpleEnrollmentSettings Enter");
                if (GetSimpleEnrollmentEntityByDeviceUdid(entity.deviceUdid) == null)
                {
                    EnrollmentSettingsEntity settingsEntity = new EnrollmentSettingsEntity();
                    settingsEntity.StatusCode = entity.enrollmentEntity.StatusCode;
                    settingsEntity.DeviceUdid = entity.deviceUdid;
                    settingsEntity.AWAuthenticationToken = entity.enrollmentEntity.AWAuthenticationToken;
                    settingsEntity.AWHMACKey = entity.enrollmentEntity.AWHMACKey;
                    settingsEntity.ServerUrl = entity.serverUrl;
                    settingsEntity.GroupId = entity.groupId;
                    settingsEntity.EmailId = entity.emailId;
                    settingsEntity.UserId = entity.enrollmentEntity.UserId;
                    settingsEntity.UserName = entity.enrollmentEntity.Username;
                    settingsEntity.UpdateOn = DateTime.UtcNow;
                    settingsEntity.CreatedOn = DateTime.UtcNow;


                    ILiteCollection<EnrollmentSettingsEntity> col = db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName);
                    col.Insert(settingsEntity);
                    // The indexes are ensured after the insert, so the first insert into an empty
                    // collection also creates them.
                    col.EnsureIndex(x => x.AWHMACKey);
                    col.EnsureIndex(x => x.DeviceUdid);
                    Log.DebugLog("SaveSimpleEnrollmentSettings successfully");

                    return true;
                }

                ILiteCollection<EnrollmentSettingsEntity> colUpdate = db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName);
                // FindOne takes the first match, while the existence check took the newest; with
                // one row per UDID these are the same row.
                EnrollmentSettingsEntity updateEntity = colUpdate.FindOne(x => !string.IsNullOrEmpty(x.DeviceUdid) && x.DeviceUdid.Equals(entity.deviceUdid, StringComparison.OrdinalIgnoreCase));

                updateEntity.StatusCode = entity.enrollmentEntity.StatusCode;
                updateEntity.DeviceUdid = entity.deviceUdid;
                updateEntity.AWAuthenticationToken = entity.enrollmentEntity.AWAuthenticationToken;
                updateEntity.AWHMACKey = entity.enrollmentEntity.AWHMACKey;
                updateEntity.ServerUrl = entity.serverUrl;
                updateEntity.GroupId = entity.groupId;
                updateEntity.EmailId = entity.emailId;
                updateEntity.UserId = entity.enrollmentEntity.UserId;
                updateEntity.UserName = entity.enrollmentEntity.Username;
                updateEntity.UpdateOn = DateTime.UtcNow;
                // The update path also resets CreatedOn, so after any update CreatedOn equals
                // UpdateOn.
                updateEntity.CreatedOn = DateTime.UtcNow;

                colUpdate.Update(updateEntity);

                Log.DebugLog("Updated SaveSimpleEnrollmentSettings successfully");
                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "SaveSimpleEnrollmentSettings failed");
                return false;
            }
        }

        /// <summary>
        /// Empties the enrollment collection. Afterwards the newest-row readers return null, and
        /// the next MigrateSqlToLite run copies enrollment from SQLite again.
        /// </summary>
        public bool DeleteEnrollmentSettings()
        {
            try
            {
                ILiteCollection<EnrollmentSettingsEntity> col = db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName);
                col.DeleteAll();
                Log.DebugLog("Deleted enrollment settings.");

                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "DeleteEnrollmentSettings failed");
                return false;
            }
        }

        /// <summary>
        /// Two-step lookup: the user-profile flag from Configuration selects the ActiveUserProfile
        /// or ActiveDeviceProfile row, that row's Value gives the profile UUID, and the newest
        /// JwtToken row with that UUID supplies the token. Example: with the flag false and the
        /// ActiveDeviceProfile row holding "p1", only JwtToken rows with ProfileUuid "p1" are
        /// considered.
        /// </summary>
        public string GetJwtToken()
        {
            string jwtToken = string.Empty;

            try
            {
                bool userProfile = Configuration.GetInstance().GetUserProfileEnabledFlag();
                string profileUuid = GetActiveProfile(userProfile);

                ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                jwtToken = col.Find(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(JwtToken, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.Value;
                Log.DebugLog("Got Jwt token and is non empty [{0}]", !string.IsNullOrEmpty(jwtToken));

                return jwtToken;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetJwtToken");
                jwtToken = string.Empty;
            }

            return jwtToken;
        }

        /// <summary>
        /// Mapping rows use the profile UUID as both Key and ProfileUuid, with the certificate
        /// thumbprint as Value. This returns the newest such Value, or null when none exists; the
        /// active profile plays no part.
        /// </summary>
        public string GetCertificateUserProfileMapping(string profileUuid)
        {
            string certificateThumbprint = string.Empty;

            try
            {
                ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                certificateThumbprint = col.Find(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(profileUuid, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.Value;

                Log.DebugLog("Got certificate user profile map entry [{0}] [{1}]", certificateThumbprint, profileUuid);
                return certificateThumbprint;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetCertificateUserProfileMapping");
                certificateThumbprint = string.Empty;
            }

            return certificateThumbprint;
        }



        /// <summary>
        /// Not scoped to a profile: it returns the newest SyncTime row of any profile, or null.
        /// </summary>
        public string GetSyncTime()
        {
            string syncTime = string.Empty;

            try
            {
                ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                syncTime = col.Find(x => x.Key.Equals(SyncTime, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.Value;
                Log.DebugLog("Got Sync time [{0}]", syncTime);

                return syncTime;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetSyncTime");
                syncTime = string.Empty;
            }

            return syncTime;
        }

        /// <summary>
        /// Returns the Value of the newest ActiveUserProfile or ActiveDeviceProfile row, or null if
        /// that key was never saved. The JWT, etag, AWCM, tunnel-config and endpoint reads all
        /// start here, so until SaveActiveProfile runs for a kind, those reads find nothing for it.
        /// </summary>
        public string GetActiveProfile(bool isUserProfile)
        {
            string profileUuid = string.Empty;

            try
            {

                ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                profileUuid = col.Find(x => x.Key.Equals(isUserProfile ? ActiveUserProfile : ActiveDeviceProfile, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.Value;

                Log.TraceLog("Got ActiveProfile [{0}]", profileUuid);

                return profileUuid;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetActiveProfile");
                profileUuid = string.Empty;
            }

            return profileUuid;
        }

        

        /// <summary>
        /// Finds the tunnel configuration whose ProfileUuid equals the active profile of the given
        /// kind, taking the newest. A missing active profile leads to null, which
        /// SaveTunnelConfigurationJson reads as "insert".
        /// </summary>
        public TunnelConfigurationEntity GetActiveTunnelConfigEntityByUserProfile(bool isUserProfile)
        {
            try
            {
                string activeProfileUuid = GetActiveProfile(isUserProfile);

                ILiteCollection<TunnelConfigurationEntity> col = db.GetCollection<TunnelConfigurationEntity>(TunnelConfigTableName);

                return col.Find(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(activeProfileUuid))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault();

            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetActiveTunnelConfigEntityByUserProfileUuid");
            }

            return null;
        }

        /// <summary>
        /// Device and user etags live under different keys, Etag and "UserEtag", and each is scoped
        /// to the active profile of its kind.
        /// </summary>
        public string GetEtag(bool userProfile)
        {
            string etag = string.Empty;

            try
            {
                Configuration config = Configuration.GetInstance();
                string profileUuid = GetActiveProfile(userProfile);
                ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                etag = col.Find(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(userProfile ? "UserEtag" : Etag, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.Value;
                Log.DebugLog("Got Etag [[{0}]]", etag);

                return etag;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetEtag");
                etag = string.Empty;
            }

            return etag;
        }

        /// <summary>
        /// Newest endpoint row whose FriendlyName matches ignoring case; returns its ProfileUuid,
        /// or null if there is no match.
        /// </summary>
        public string GetProfileUuidByFriendlyName(string friendlyName)
        {
            string profileUuid = string.Empty;

            try
            {


                ILiteCollection<ProfileEndpointDetailsEntity> col = db.GetCollection<ProfileEndpointDetailsEntity>(ProfileEndpointDetailsSettingsTableName);
                profileUuid = col.Find(x => x.FriendlyName.Equals(friendlyName, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.ProfileUuid;

                Log.DebugLog("Got GetProfileUuidByFriendlyName [{0}] [{1}]", friendlyName, profileUuid);

                return profileUuid;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetProfileUuidByFriendlyName");
                profileUuid = string.Empty;
            }

            return profileUuid;
        }

        /// <summary>
        /// Returns the first endpoint row for the active profile, without ordering by UpdateOn.
        /// SaveProfileEndpointDetails updates rather than duplicates a matching name or UUID, so
        /// normally only one row qualifies.
        /// </summary>
        public ProfileEndpointDetailsEntity GetProfileEndpointDetailsEntityByUserProfile(bool userProfile)
        {
            ProfileEndpointDetailsEntity profileEndpointDetailsEntity = null;

            try
            {
                string profileUuid = GetActiveProfile(userProfile);

                ILiteCollection<ProfileEndpointDetailsEntity> col = db.GetCollection<ProfileEndpointDetailsEntity>(ProfileEndpointDetailsSettingsTableName);
                profileEndpointDetailsEntity = col.Find(x => x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase))?.FirstOrDefault();

                Log.TraceLog("Got GetProfileEndpointDetailsEntityByUserProfile [{0}] [{1}]", profileUuid, profileEndpointDetailsEntity?.FriendlyName);

                return profileEndpointDetailsEntity;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetProfileEndpointDetailsEntityByUserProfile");
                profileEndpointDetailsEntity = null;
            }

            return profileEndpointDetailsEntity;
        }

        /// <summary>
        /// Matches on either the friendly name or the UUID. SaveProfileEndpointDetails uses a
        /// non-empty result to switch from insert to update.
        /// </summary>
        public string GetProfileUuidByFriendlyNameOrProfileUuid(string friendlyName, string profileUuid)
        {
            string dbProfileUuid = string.Empty;

            try
            {
                ILiteCollection<ProfileEndpointDetailsEntity> col = db.GetCollection<ProfileEndpointDetailsEntity>(ProfileEndpointDetailsSettingsTableName);
                dbProfileUuid = col.Find(x => x.FriendlyName.Equals(friendlyName, StringComparison.OrdinalIgnoreCase) || x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.ProfileUuid;

                Log.DebugLog("Got GetProfileUuidByFriendlyNameOrProfileUuid [{0}] [{1}]", friendlyName, dbProfileUuid);

                return dbProfileUuid;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetProfileUuidByFriendlyNameOrProfileUuid");
                dbProfileUuid = string.Empty;
            }

            return dbProfileUuid;
        }

        /// <summary>
        /// Returns the friendly names for one kind of profile plus one name to preselect. When an
        /// active device configuration exists and is not user-profile-enabled, it lists endpoints
        /// whose sync URL contains "profile_context=Device" and takes the first. Otherwise it lists
        /// the endpoints without that marker and takes the active user profile's endpoint name.
        /// </summary>
        public Tuple<List<string>, string> GetAllProfileEndpointFriendlyNames()
        {
            List<string> list = new List<string>();
            string deviceProfileFriendlyName = string.Empty;

            try
            {
                TunnelConfigurationEntity entity = GetActiveTunnelConfigEntityByUserProfile(false);
                ILiteCollection<ProfileEndpointDetailsEntity> col = db.GetCollection<ProfileEndpointDetailsEntity>(ProfileEndpointDetailsSettingsTableName);
                if (entity != null && !entity.UserProfileEnabled)
                {
                    list = col.Find(x => !string.IsNullOrEmpty(x.TunnelConfigurationSyncEndpointUrl) && x.TunnelConfigurationSyncEndpointUrl.Contains("profile_context=Device"))?.Select(x => x.FriendlyName)?.ToList();
                    // Which name comes first depends on the order Find yields the rows; an empty
                    // list gives string.Empty.
                    deviceProfileFriendlyName = list != null && list.Count > 0 ? list[0] : string.Empty;
                }
                else
                {
                    list = col.Find(x => !string.IsNullOrEmpty(x.TunnelConfigurationSyncEndpointUrl) && !x.TunnelConfigurationSyncEndpointUrl.Contains("profile_context=Device"))?.Select(x => x.FriendlyName)?.ToList();
                    // If the active user profile has no endpoint row, the call returns null and
                    // reading FriendlyName throws, so the method falls to the catch and returns
                    // (null, null).
                    deviceProfileFriendlyName = GetProfileEndpointDetailsEntityByUserProfile(true).FriendlyName;
                }

                Log.TraceLog("GetAllProfileEndpointFriendlyNames count [{0}]", list?.Count());
                return new Tuple<List<string>, string>(list, deviceProfileFriendlyName);
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetAllProfileEndpointFriendlyNames");
            }

            return new Tuple<List<string>, string> (null, null);
        }

        /// <summary>
        /// Returns (url, port) for the active profile of the kind chosen by the Configuration flag,
        /// each from the newest row of its key; an item is null when its row is missing.
        /// SaveAwcmInfo checks each item on its own to choose insert or update.
        /// </summary>
        public Tuple<string, string> GetAwcmInfo()
        {
            string awcmUrl = string.Empty;
            string awcmPort = string.Empty;

            try
            {
                Configuration config = Configuration.GetInstance();
                bool userProfile = config.GetUserProfileEnabledFlag();
                string profileUuid = GetActiveProfile(userProfile);

                ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                awcmUrl = col.Find(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(AwcmUrl, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.Value;
                awcmPort = col.Find(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(AwcmPort, StringComparison.OrdinalIgnoreCase))?.OrderByDescending(x => x.UpdateOn)?.FirstOrDefault()?.Value;

                Log.DebugLog("AwcmUrl and Port [[{0}]] [[{1}]]", string.IsNullOrEmpty(awcmUrl) ? string.Empty : awcmUrl, string.IsNullOrEmpty(awcmPort) ? string.Empty : awcmPort);

                return new Tuple<string, string>(awcmUrl, awcmPort);
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "GetAwcmInfo");
                awcmUrl = string.Empty;
                awcmPort = string.Empty;
            }

            return new Tuple<string, string>(awcmUrl, awcmPort);
        }

        /// <summary>
        /// Stores the token under the active profile; with no active profile it returns false
        /// without writing. The insert or update choice comes from GetJwtToken, which reads the
        /// same profile, so the update's FindOne looks for the row that check found.
        /// </summary>
        public bool SaveJWTToken(string jwtToken, string deviceUdid)
        {
            try
            {
                bool userProfile = Configuration.GetInstance().GetUserProfileEnabledFlag();
                string profileUuid = GetActiveProfile(userProfile);

                if (string.IsNullOrEmpty(profileUuid))
                {
                    Log.WarnLog("SaveJWTToken: no active profile.");
                    return false;
                }

                if (string.IsNullOrEmpty(GetJwtToken()))
                {
                    //Insert
                    LookupConfigurationEntity entity = new LookupConfigurationEntity();
                    entity.Key = JwtToken;
                    entity.Value = jwtToken;
                    entity.DeviceUdid = deviceUdid;
                    entity.ProfileUuid = profileUuid;
                    entity.UpdateOn = DateTime.UtcNow;
                    entity.CreatedOn = DateTime.UtcNow;

                    ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                    col.Insert(entity);
                    Log.DebugLog("Created entry for Jwt token.");
                    // Indexed after the insert, so the first insert into a new collection also
                    // creates the DeviceUdid index.
                    col.EnsureIndex(x => x.DeviceUdid);

                    return true;
                }

                ILiteCollection<LookupConfigurationEntity> colUpdate = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                LookupConfigurationEntity updateEntity = colUpdate.FindOne(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(JwtToken, StringComparison.OrdinalIgnoreCase));

                updateEntity.Value = jwtToken;
                updateEntity.ProfileUuid = profileUuid;
                updateEntity.UpdateOn = DateTime.UtcNow;

                colUpdate.Update(updateEntity);

                Log.DebugLog("Updated Jwt token.");
                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "SaveJWTToken");
                return false;
            }
        }

        /// <summary>
        /// Sync time is one value for the whole database: both the existence check and the update
        /// match on Key only. An update moves that row's ProfileUuid to the current active profile.
        /// On insert, the active profile may be null and is stored that way, and GetSyncTime still
        /// finds the row because it ignores the profile.
        /// </summary>
        public bool SaveSyncTime(string syncTime, string deviceUdid)
        {
            try
            {
                string existingSyncTime = GetSyncTime();
                bool userProfile = Configuration.GetInstance().GetUserProfileEnabledFlag();
                string profileUuid = GetActiveProfile(userProfile);

                if (string.IsNullOrEmpty(existingSyncTime))
                {
                    //Insert
                    LookupConfigurationEntity entity = new LookupConfigurationEntity();
                    entity.Key = SyncTime;
                    entity.Value = syncTime;
                    entity.DeviceUdid = deviceUdid;
                    entity.ProfileUuid = profileUuid;
                    entity.UpdateOn = DateTime.UtcNow;
                    entity.CreatedOn = DateTime.UtcNow;

                    ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                    col.Insert(entity);
                    Log.DebugLog("Created entry for sync time.");
                    col.EnsureIndex(x => x.DeviceUdid);
                    return true;
                }

                ILiteCollection<LookupConfigurationEntity> colUpdate = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                LookupConfigurationEntity updateEntity = colUpdate.FindOne(x => x.Key.Equals(SyncTime, StringComparison.OrdinalIgnoreCase));

                updateEntity.Value = syncTime;
                updateEntity.ProfileUuid = profileUuid;
                updateEntity.UpdateOn = DateTime.UtcNow;

                colUpdate.Update(updateEntity);

                Log.DebugLog("Updated Sync time.");
                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "SaveSyncTime");
                return false;
            }
        }

        /// <summary>
        /// Keeps one row per kind, ActiveUserProfile or ActiveDeviceProfile, with both Value and
        /// ProfileUuid set to the UUID. Switching profiles updates that row in place instead of
        /// adding another, so GetActiveProfile sees the change on its next call.
        /// </summary>
        public bool SaveActiveProfile(string profileUuid, bool userProfile, string deviceUdid)
        {
            try
            {
                Configuration config = Configuration.GetInstance();

                string activeProfileUuid = GetActiveProfile(userProfile);

                if (string.IsNullOrEmpty(activeProfileUuid))
                {
                    //Insert
                    LookupConfigurationEntity entity = new LookupConfigurationEntity();
                    entity.Key = userProfile ? ActiveUserProfile : ActiveDeviceProfile;
                    entity.Value = profileUuid;
                    entity.DeviceUdid = deviceUdid;
                    entity.ProfileUuid = profileUuid;
                    entity.UpdateOn = DateTime.UtcNow;
                    entity.CreatedOn = DateTime.UtcNow;

                    ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                    col.Insert(entity);
                    Log.DebugLog("Created entry for ActiveProfile [{0}]", profileUuid);
                    col.EnsureIndex(x => x.DeviceUdid);
                    return true;
                }
                ILiteCollection<LookupConfigurationEntity> colUpdate = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                LookupConfigurationEntity updateEntity = colUpdate.FindOne(x => x.Key.Equals(userProfile ? ActiveUserProfile : ActiveDeviceProfile, StringComparison.OrdinalIgnoreCase));

                updateEntity.Value = profileUuid;
                updateEntity.ProfileUuid = profileUuid;
                updateEntity.UpdateOn = DateTime.UtcNow;

                colUpdate.Update(updateEntity);

                Log.DebugLog("Updated ActiveProfile [{0}]", profileUuid);
                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "SaveActiveProfile");
                return false;
            }
        }

        /// <summary>
        /// Upserts the thumbprint for a profile. Key and ProfileUuid are both the profile UUID, so
        /// GetCertificateUserProfileMapping finds the row without the active profile.
        /// </summary>
        public bool SaveCertificateUserProfileMapping(string certificateThumbprint, string profileUuid, string deviceUdid)
        {
            try
            {
                if (string.IsNullOrEmpty(GetCertificateUserProfileMapping(profileUuid)))
                {
                    //Insert
                    LookupConfigurationEntity entity = new LookupConfigurationEntity();
                    entity.Key = profileUuid;
                    entity.Value = certificateThumbprint;
                    entity.DeviceUdid = deviceUdid;
                    entity.ProfileUuid = profileUuid;
                    entity.UpdateOn = DateTime.UtcNow;
                    entity.CreatedOn = DateTime.UtcNow;

                    ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                    col.Insert(entity);
                    Log.DebugLog("Created client cert and user profile mapping [{0}] [{1}]", certificateThumbprint, profileUuid);
                    col.EnsureIndex(x => x.DeviceUdid);
                    return true;
                }
                ILiteCollection<LookupConfigurationEntity> colUpdate = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                LookupConfigurationEntity updateEntity = colUpdate.FindOne(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(profileUuid, StringComparison.OrdinalIgnoreCase));

                updateEntity.Value = certificateThumbprint;
                updateEntity.ProfileUuid = profileUuid;
                updateEntity.UpdateOn = DateTime.UtcNow;

                colUpdate.Update(updateEntity);

                Log.DebugLog("Updated client cert and user profile mapping [{0}] [{1}]", certificateThumbprint, profileUuid);
                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "SaveCertificateUserProfileMapping");
                return false;
            }
        }

        /// <summary>
        /// An empty etag returns false before any write. Otherwise it inserts when GetEtag found
        /// nothing for the active profile of this kind, and overwrites that row when it found one.
        /// </summary>
        public bool SaveEtag(string etag, string deviceUdid, bool userProfile)
        {
            try
            {
                string storedEtag = GetEtag(userProfile);
                Configuration config = Configuration.GetInstance();
                string profileUuid = GetActiveProfile(userProfile);

                if (string.IsNullOrEmpty(etag))
                {
                    Log.WarnLog("SaveEtag: Etag cannot be empty or null.");
                    return false;
                }

                if (string.IsNullOrEmpty(storedEtag))
                {
                    //Insert
                    LookupConfigurationEntity entity = new LookupConfigurationEntity();
                    entity.Key = userProfile ? "UserEtag" : Etag;
                    entity.Value = etag;
                    entity.DeviceUdid = deviceUdid;
                    entity.ProfileUuid = profileUuid;
                    entity.UpdateOn = DateTime.UtcNow;
                    entity.CreatedOn = DateTime.UtcNow;

                    ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                    col.Insert(entity);
                    Log.DebugLog("Created entry for Etag.");
                    col.EnsureIndex(x => x.DeviceUdid);
                    return true;
                }

                ILiteCollection<LookupConfigurationEntity> colUpdate = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                LookupConfigurationEntity updateEntity = colUpdate.FindOne(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(userProfile ? "UserEtag" : Etag, StringComparison.OrdinalIgnoreCase));

                updateEntity.Value = etag;
                updateEntity.ProfileUuid = profileUuid;
                updateEntity.UpdateOn = DateTime.UtcNow;

                colUpdate.Update(updateEntity);

                Log.DebugLog("Updated Etag.");
                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "SaveEtag");
                return false;
            }
        }

        /// <summary>
        /// Upserts an endpoint row matched by friendly name or by profile UUID. Example: with a row
        /// ("Work", "u1") stored, saving ("Work", "u2") matches on the name and the row becomes
        /// ("Work", "u2"), while saving ("Home", "u1") matches on the UUID and renames it to
        /// "Home".
        /// </summary>
        public bool SaveProfileEndpointDetails(string profileUuid, string friendlyName, string endpoint, bool isDefault)
        {
            try
            {

                if (string.IsNullOrEmpty(GetProfileUuidByFriendlyNameOrProfileUuid(friendlyName, profileUuid)))
                {
                    //Insert
                    ProfileEndpointDetailsEntity entity = new ProfileEndpointDetailsEntity();
                    entity.FriendlyName = friendlyName;
                    entity.ProfileUuid = profileUuid;
                    entity.IsDefaultTunnelProfile = isDefault;
                    entity.TunnelConfigurationSyncEndpointUrl = endpoint;
                    entity.UpdateOn = DateTime.UtcNow;
                    entity.CreatedOn = DateTime.UtcNow;

                    ILiteCollection<ProfileEndpointDetailsEntity> col = db.GetCollection<ProfileEndpointDetailsEntity>(ProfileEndpointDetailsSettingsTableName);
                    col.Insert(entity);
                    Log.DebugLog("Created record SaveProfileEndpointDetails [{0}] [{1}]", profileUuid, friendlyName);
                    col.EnsureIndex(x => x.FriendlyName);

                    return true;
                }

                ILiteCollection<ProfileEndpointDetailsEntity> colUpdate = db.GetCollection<ProfileEndpointDetailsEntity>(ProfileEndpointDetailsSettingsTableName);
                // If the name matches one row and the UUID another, FindOne updates whichever it
                // returns first, and the other row stays as it was.
                ProfileEndpointDetailsEntity updateEntity = colUpdate.FindOne(x => x.FriendlyName.Equals(friendlyName, StringComparison.OrdinalIgnoreCase) || x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase));

                updateEntity.FriendlyName = friendlyName;
                updateEntity.ProfileUuid = profileUuid;
                updateEntity.IsDefaultTunnelProfile = isDefault;
                updateEntity.TunnelConfigurationSyncEndpointUrl = endpoint;
                updateEntity.UpdateOn = DateTime.UtcNow;
                
                colUpdate.Update(updateEntity);

                Log.DebugLog("Updated SaveProfileEndpointDetails [{0}] [{1}]", profileUuid, friendlyName);
                return true;
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "SaveProfileEndpointDetails");
                return false;
            }
        }

        /// <summary>
        /// Checks both values, then upserts URL and port as two separate lookup rows under the
        /// active profile. The port must parse as an integer from 1 to 65535: "443" passes, "0" and
        /// "70000" return false, and "abc" makes Convert.ToInt32 throw, so the catch returns false.
        /// </summary>
        public bool SaveAwcmInfo(string deviceUdid, string url, string port)
        {
            try
            {
                bool status = false;
                // Read before the checks; each item is tested on its own below, so one of URL and
                // port can be inserted while the other is updated.
                Tuple<string, string> awcmInfo = GetAwcmInfo();
                bool userProfile = Configuration.GetInstance().GetUserProfileEnabledFlag();
                string profileUuid = GetActiveProfile(userProfile);

                if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(port))
                {
                    Log.WarnLog("SaveAwcmInfo: Url or Port cannot be empty or null.");
                    return false;
                }

                int portNumber = Convert.ToInt32(port);
                if (portNumber <= 0 || portNumber > UInt16.MaxValue)
                {
                    Log.WarnLog("SaveAwcmInfo: Port number not correct [{0}] Please configure valid port.", portNumber);
                    return false;
                }

                if (string.IsNullOrEmpty(awcmInfo.Item1))
                {
                    #region Url
                    //Insert
                    LookupConfigurationEntity entity = new LookupConfigurationEntity();
                    entity.Key = AwcmUrl;
                    entity.Value = url;
                    entity.DeviceUdid = deviceUdid;
                    entity.ProfileUuid = profileUuid;
                    entity.UpdateOn = DateTime.UtcNow;
                    entity.CreatedOn = DateTime.UtcNow;

                    ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                    col.Insert(entity);
                    Log.DebugLog("Created entry for AwcmInfo Url.");
                    col.EnsureIndex(x => x.DeviceUdid);
                    #endregion Url

                    status = true;
                }
                else
                {
                    #region Update Url
                    ILiteCollection<LookupConfigurationEntity> colUpdate = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                    LookupConfigurationEntity updateEntity = colUpdate.FindOne(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(AwcmUrl, StringComparison.OrdinalIgnoreCase));

                    updateEntity.Value = url;
                    updateEntity.ProfileUuid = profileUuid;
                    updateEntity.UpdateOn = DateTime.UtcNow;

                    colUpdate.Update(updateEntity);

                    Log.DebugLog("Updated AwcmInfo Url.");
                    #endregion Update Url

                    status = true;
                }

                if (string.IsNullOrEmpty(awcmInfo.Item2))
                {
                    #region Port
                    //Insert
                    LookupConfigurationEntity entity = new LookupConfigurationEntity();
                    entity.Key = AwcmPort;
                    entity.Value = port;
                    entity.DeviceUdid = deviceUdid;
                    entity.ProfileUuid = profileUuid;
                    entity.UpdateOn = DateTime.UtcNow;
                    entity.CreatedOn = DateTime.UtcNow;

                    ILiteCollection<LookupConfigurationEntity> col = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                    col.Insert(entity);
                    Log.DebugLog("Created entry for AwcmInfo Port.");
                    col.EnsureIndex(x => x.DeviceUdid);
                    #endregion Port

                    // status was set to true on both URL paths, so each port branch returns true
                    // once its write call returns.
                    return status;
                }
                else
                {
                    #region Update Port
                    ILiteCollection<LookupConfigurationEntity> colUpdate = db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName);
                    LookupConfigurationEntity updateEntity = colUpdate.FindOne(x => !string.IsNullOrEmpty(x.ProfileUuid) && x.ProfileUuid.Equals(profileUuid, StringComparison.OrdinalIgnoreCase) && x.Key.Equals(AwcmPort, StringComparison.OrdinalIgnoreCase));

                    updateEntity.Value = port;
                    updateEntity.ProfileUuid = profileUuid;
                    updateEntity.UpdateOn = DateTime.UtcNow;

                    colUpdate.Update(updateEntity);

                    Log.DebugLog("Updated AwcmInfo Port.");
                    #endregion Update Port

                    return status;
                }
            }
            catch (Exception exp)
            {
                Log.LogException(exp, "SaveAwcmInfo");
                return false;
            }
        }

        /// <summary>
        /// Deletes all rows from the enrollment, tunnel configuration and lookup collections, in
        /// that order, and leaves the profile endpoint collection and the registry key in place. A
        /// failure partway keeps the earlier deletions and returns false.
        /// </summary>
        public bool CleanupDBData()
        {
            try
            {
                db.GetCollection<EnrollmentSettingsEntity>(EnrollmentSettingsTableName)?.DeleteAll();
                Log.DebugLog("Successfully deleted EnrollmentSettings data");

                db.GetCollection<TunnelConfigurationEntity>(TunnelConfigTableName)?.DeleteAll();
                Log.DebugLog("Successfully deleted TunnelConfiguration data");

                db.GetCollection<LookupConfigurationEntity>(LookupConfigurationTableName)?.DeleteAll();
                Log.DebugLog("Successfully deleted Lookup Configuration data");

                return true;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "CleanupDBData");
            }

            return false;
        }
    }
}
