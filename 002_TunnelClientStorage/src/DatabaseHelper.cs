/*
 * Keeps the tunnel client's state in one password-protected SQLite database, reached through a
 * single shared connection on a process-wide singleton. InitDB is the entry point. On first run it
 * creates the data folder and the database, rekeys the file to a random password, wraps that
 * password with Windows DPAPI into the registry, builds the schema and records version 2.0. On
 * later runs it unwraps the stored key and reopens the file. With the connection open, the other
 * methods read and write enrollment settings, ETags, gateways and their certificates, traffic rule
 * sets, configurations with key/value lookup rows, SCEP details and client certificates. Each
 * method catches and logs its own exceptions and returns false, null, empty or a default instead
 * of throwing.
 */
using Enrollment.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using TunnelClient.Entity;
using VPNCommon;
using VPNCommon.FileSystem;
using Microsoft.Win32;
using System.Diagnostics;

namespace TunnelClient.Storage
{
    /// <summary>
    /// Implements IStorage over the one SQLiteConnection held in conn, so every query method needs
    /// InitDB or InitDbConnection to have opened it first. If conn is still null or closed, each
    /// call fails inside its own try block and returns its failure value. Only creating and
    /// deleting the instance takes a lock; queries on the shared connection are not serialized by
    /// this class.
    /// </summary>
    public class DatabaseHelper : IStorage
    {
        /// <summary>
        /// The single connection every query uses. Each InitDbConnection call replaces it;
        /// CloseDbConnection and ChangeDatabasePassword close it, and only Dispose sets it back to
        /// null.
        /// </summary>
        private SQLiteConnection conn = null;
        /// <summary>
        /// Holds the last connection string built by InitDbConnection, including the password value
        /// that was passed in.
        /// </summary>
        private DbConnectionStringBuilder connstring = null;

        /// <summary>
        /// Base folder. The database lives in its TunnelData subfolder, which IsDatabaseExists
        /// creates when absent and which InitDbConnection uses as the Data Source.
        /// </summary>
        private string filePath = "C:\\Program Files\\Renvivan\\EvviNo Tunnel\\";
        /// <summary>
        /// Database file name inside TunnelData. IsDatabaseExists checks for the same name through
        /// its own string literal, so the two must change together.
        /// </summary>
        private string fileName = "TunnelDb.sqlite";

        /// <summary>
        /// Logger and Log come from the same GetLogger call. The setup and key methods mostly write
        /// through Logger, and the table-level methods mostly through Log.
        /// </summary>
        private static readonly Log4Net Logger = Log4Net.GetLogger();

        private static readonly Log4Net Log = Log4Net.GetLogger();

        /// <summary>
        /// File system access used only by IsDatabaseExists; the singleton always supplies a
        /// FileSystemWrapper.
        /// </summary>
        private IFileSystemWrapper fWrapper;

        /// <summary>
        /// Cache of the unwrapped password bytes. Once filled, GetDecryptedDatabaseKey returns it
        /// without reading the registry again, for the life of this instance.
        /// </summary>
        private byte[] decryptedDatabaseKey;

        /// <summary>
        /// The DPAPI-protected password bytes most recently read from the registry by
        /// GetDecryptedDatabaseKey, exposed through EncryptedKey.
        /// </summary>
        private byte[] encryptedDatabaseKey;

        /// <summary>
        /// The object returned by Instance. DeleteInstance clears it, so the next access builds a
        /// fresh object with no connection and empty key caches.
        /// </summary>
        private static DatabaseHelper instance;

        private const string SERVERURL = "ServerUrl";
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE whose enrollment values DeleteEnrollmentData
        /// removes; the next four constants name those values.
        /// </summary>
        public const string REGISTRYLOCATION = "SOFTWARE\\EvviNo Tunnel\\Tunnel";
        public const string COSTOMCONFIG = "CustomConfiguration";
        public const string TUNNELCONFIG = "TunnelConfiguration";
        public const string DEVICETRAFFICRULES = "DeviceTrafficRules";
        public const string ENROLLMENTSTATUS = "ENROLLMENTSTATUS";
        /// <summary>
        /// Registry value name under which the protected database password is stored and looked up.
        /// </summary>
        public const string DbRegistryKey = "TunnelSecure";

        /// <summary>
        /// Private, so objects are only obtained through Instance.
        /// </summary>
        private DatabaseHelper(IFileSystemWrapper wrapper)
        {
            fWrapper = wrapper;
        }

        /// <summary>
        /// Guards creation and deletion of the singleton.
        /// </summary>
        private static readonly object instanceLock = new object();

        /// <summary>
        /// Double-checked lookup. The outer null test skips the lock once an object exists; the
        /// inner test stops two threads that both saw null from each creating an object.
        /// </summary>
        public static DatabaseHelper Instance
        {
             
            get
            {
                if (instance == null)
                {
                    lock (instanceLock)
                    {
                        if (instance == null)
                        {
                            instance = new DatabaseHelper(new FileSystemWrapper());
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Closes the current connection and drops the singleton under the lock. The old object is
        /// not disposed, so a caller that still holds it keeps a closed connection.
        /// </summary>
        public static void DeleteInstance()
        {
            if (instance != null)
            {
                lock (instanceLock)
                {
                    instance.CloseDbConnection();
                    instance = null;
                }
            }
        }

        /// <summary>
        /// Set by GetDecryptedDatabaseKey to the protected bytes it read from the registry.
        /// </summary>
        public byte[] EncryptedKey
        {
            get { return encryptedDatabaseKey; }
            set { encryptedDatabaseKey = value; }
        }

        /// <summary>
        /// Builds a connection string for the database file and opens a new connection with the
        /// given password; returns true only when Open succeeds. FailIfMissing=false lets SQLite
        /// create an empty file on first use, which InitDB's first-run path depends on.
        /// Pooling=true lets closed connections go back to the provider's pool.
        /// </summary>
        public bool InitDbConnection(string passWord)
        {
            bool returnValue = false;
            try
            {
                // Example: with fileName set to TunnelDb.sqlite, the data source is that file
                // inside the TunnelData folder under filePath.
                string dbFile = filePath + @"\TunnelData\" + fileName;
                connstring = new DbConnectionStringBuilder();
                // Foreign Keys=False turns off SQLite foreign-key enforcement for this connection,
                // so the REFERENCES clauses in the schema are not checked. The password is passed
                // through exactly as given, so it must match the key the file was last set to.
                connstring.ConnectionString = String.Format("Data Source={0};Pooling=true;FailIfMissing=false;Foreign Keys=False;password={1}", dbFile, passWord);
                this.conn = new SQLiteConnection(connstring.ConnectionString);
                conn.Open();
                returnValue = true;
            }
            catch (Exception ex)
            {
                // If the failure came after Open, the connection is closed before the exception is
                // logged.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                returnValue = false;

                Logger.LogException(ex, "InitDbConnection");
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the database password as an ASCII string. The cached bytes are used first.
        /// Otherwise the protected blob is read from the registry and, only when the process runs
        /// as LocalSystem, unwrapped with DPAPI and cached. Any other account gets an empty string,
        /// as does a missing registry value or a failed unwrap.
        /// </summary>
        public string GetDecryptedDatabaseKey()
        {
            string decryptedKey = string.Empty;

            try
            {
                if (this.decryptedDatabaseKey != null && this.decryptedDatabaseKey.Length > 0)
                {
                    // ASCII reproduces the bytes exactly because GenerateDbPassword produces
                    // Base64 text, which uses only ASCII characters.
                    return Encoding.ASCII.GetString(this.decryptedDatabaseKey);
                }

                var encyrptedDbPwd = GetSecureKeyValue(DatabaseHelper.DbRegistryKey);
                if (encyrptedDbPwd != null)
                {
                    // Recorded even when the caller is not SYSTEM and decryption is skipped.
                    this.EncryptedKey = encyrptedDbPwd;
                    if (WindowsIdentity.GetCurrent().IsSystem)
                    {
                        Logger.DebugLog("System Process is accessing database key.");
                        // CurrentUser scope ties the blob to the account that protected it.
                        // SetupDatabaseKey uses the same scope and no entropy, so unprotecting
                        // works only under the account that ran setup.
                        this.decryptedDatabaseKey = ProtectedData.Unprotect(encyrptedDbPwd, null, DataProtectionScope.CurrentUser);
                        decryptedKey = Encoding.ASCII.GetString(this.decryptedDatabaseKey);
                    }
                    else
                    {
                        Logger.DebugLog("User Process is accessing database.");
                    }
                    return decryptedKey;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Failed to Decrypt Database Key.");
                return decryptedKey;
            }

            return decryptedKey;
        }

        /// <summary>
        /// Closes conn if it is open and reports true. If conn is null (never initialized, or
        /// disposed), the State check throws; that is logged and reported as false.
        /// </summary>
        public bool CloseDbConnection()
        {
            bool returnValue = false;
            try
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                returnValue = true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CloseDbConnection");
            }

            return returnValue;
        }

        /// <summary>
        /// Releases the connection and sets it to null. After this every query method fails in its
        /// catch block until InitDbConnection assigns a new connection.
        /// </summary>
        public bool Dispose()
        {
            bool retVal = false;

            try
            {
                if (conn != null)
                {
                    conn.Dispose();
                    conn = null;
                }

                retVal = true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "DisposeDbConnection");
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// InitDB calls this on a new database while conn is open with the temporary password. Only
        /// when the registry holds no protected key does it generate a fresh password, rekey the
        /// file and store the DPAPI-wrapped bytes. An existing registry value is left alone and the
        /// file keeps its current password. A false from ChangeDatabasePassword skips the registry
        /// write, yet the method still returns true. It returns false only when an exception
        /// escapes, for example from Protect or the registry write.
        /// </summary>
        public bool SetupDatabaseKey(string currentDatabaseKey)
        {
            try
            {

                var key = GetSecureKeyValue(DbRegistryKey);
                if (key == null)
                {
                    var dbPassword = GenerateDbPassword();
                    // Writing the registry only after a successful rekey keeps this method from
                    // storing a key the file was never changed to.
                    if (ChangeDatabasePassword(dbPassword, currentDatabaseKey))
                    {
                        // Protects the raw ASCII password bytes; GetDecryptedDatabaseKey reverses
                        // this with the same null entropy and scope.
                        byte[] encryptedBytes = ProtectedData.Protect(dbPassword, null, DataProtectionScope.CurrentUser);
                        VPNCommon.Util.UpdateDBRegistryKeyBinaryValue("DBKey", DbRegistryKey, encryptedBytes);
                        Logger.InfoLog($"Tunnel DB password changed.");
                    }
                }
                else
                {
                    Logger.InfoLog("Tunnel DB password exists. Keeping existing value.");
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Rekeys the database to newPassword, opening conn first if needed, then closes it.
        /// Returns false after logging if the open or the rekey throws.
        /// </summary>
        public bool ChangeDatabasePassword(byte[] newPassword, string oldPassword)
        {
            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    this.conn.Open();
                }
                conn.ChangePassword(newPassword);
                // Because the connection is closed here, InitDB must reopen it with the new key
                // before creating tables.
                conn.Close();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Fills 64 bytes from the cryptographic random generator and Base64-encodes them. 64 bytes
        /// make 21 full 3-byte groups plus one leftover byte, giving 22 four-character blocks, so
        /// the result is 88 ASCII bytes ending in two padding characters. On failure it returns an
        /// empty array.
        /// </summary>
        public byte[] GenerateDbPassword()
        {
            try
            {
                byte[] key = new byte[64];

                using (RNGCryptoServiceProvider Gen = new RNGCryptoServiceProvider())
                {
                    Gen.GetBytes(key);
                }
                // The Base64 step keeps the password printable, so it passes through the
                // connection string and Encoding.ASCII unchanged.
                return System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(key));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "GenerateDbPassword");
                return System.Text.Encoding.ASCII.GetBytes(string.Empty);
            }
        }

        /// <summary>
        /// Reads a registry blob through Util.GetDBKeyFromRegistry. A thrown exception is logged
        /// and also returns null, so callers see an absent value and a failed read the same way.
        /// </summary>
        public byte[] GetSecureKeyValue(string registryKey)
        {
            byte[] value = null;
            try
            {
                value = Util.GetDBKeyFromRegistry(registryKey);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"Fetching Database value for key {registryKey} failed.");
            }

            return value;
        }

        /// <summary>
        /// Makes sure the TunnelData folder exists and reports whether the database file is already
        /// in it. If the folder is missing it is created and false is returned without checking for
        /// the file. An exception also returns false, which sends InitDB down its first-run path.
        /// </summary>
        public bool IsDatabaseExists()
        {
            try
            {
                bool returnValue = false;
                Logger.DebugLog("IsDatabaseExists");

                //set data path
                string dataPath = filePath + (@"\TunnelData");

                if (!fWrapper.IsDirectoryExists(dataPath))
                {
                    Logger.DebugLog("Create data directory");
                    fWrapper.CreateDirectory(dataPath);
                }
                else
                {
                    // Only reached when the folder already existed, so a folder created by this
                    // call always reports no database.
                    dataPath += (@"\TunnelDb.sqlite");

                    if (fWrapper.IsFileExists(dataPath))
                    {
                        returnValue = true;
                    }
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "IsDatabaseExists");
            }
            return false;
        }

        // V2 changes to initialize DB at the start.
        public bool InitDB()
        {
            // Returns true only when a connection with the stored key is left open. On first run
            // that is the reopen after setup; on later runs it is the direct open. If
            // InitDbConnection or SetupDatabaseKey fails on first run, returnValue stays false and
            // table creation is skipped.
            bool returnValue = false;
            try
            {
                // First-run path: there is no database file, or not even the TunnelData folder,
                // yet.
                if (!this.IsDatabaseExists())
                {
                    // A throwaway random password. Opening with it creates the empty file,
                    // SetupDatabaseKey immediately rekeys away from it, and it is not stored
                    // anywhere.
                    var initialPassword = Encoding.ASCII.GetString(this.GenerateDbPassword());

                    if (this.InitDbConnection(initialPassword) &&
                       this.SetupDatabaseKey(initialPassword))
                    {
                        // ChangeDatabasePassword normally closes conn already. This covers
                        // SetupDatabaseKey keeping an existing registry key without touching the
                        // connection.
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                            // Initialize  connection with the key already stored in DB 
                        // The reopen's result is returned; it fails, for example, for a non-SYSTEM
                        // caller that receives an empty key.
                        returnValue = this.InitDbConnection(GetDecryptedDatabaseKey());
                        // Tables are created and version 2.0 recorded even if the reopen returned
                        // false; those calls then fail inside their own try blocks and log the
                        // error.
                        Logger.DebugLog("setkey successfully done.");
                        // The statements use CREATE TABLE without IF NOT EXISTS, so they only
                        // succeed on an empty database. On an existing schema they stop at the
                        // first table.
                        this.CreateDBTables();
                        // Writes the first DatabaseUpgradeHistory row, which GetDatabaseVersion
                        // later returns.
                        this.RecordDatabaseUpgrade("2.0");
                    }
                }
                else
                {

                    Logger.DebugLog("DB exit Initialize connection");
                    // If the caller is not SYSTEM the key is empty here, the open fails and
                    // InitDB reports false.
                    returnValue = this.InitDbConnection(GetDecryptedDatabaseKey());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "InitDB");
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Creates twelve tables one statement at a time on the open connection, and does nothing
        /// if conn is not open. No transaction wraps the statements, so a failure keeps the tables
        /// made so far, leaves the rest missing, and logs the exception.
        /// </summary>
        private bool CreateDBTables()
        {
            bool returnValue = false;
            try
            {
                if (conn.State != ConnectionState.Open) return returnValue;

                #region V2 Only Lookup table
                //Create Lokup table 
                using (DbCommand cmd = conn.CreateCommand())
                {
                    //Create Lookup table
                    cmd.CommandText = @"CREATE TABLE[Lookup] ([LookupId] INTEGER PRIMARY KEY AUTOINCREMENT, [DeviceUdid] NVARCHAR NOT NULL, [Key] NVARCHAR NOT NULL, [Value] NVARCHAR NOT NULL);";
                    // Lookup holds per-device key/value rows; SaveEtag and GetEtag use it with the
                    // keys Etag and UserEtag.
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created Lookup");

                //Create table EnrollmentSettings
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // DeviceUdid, ServerUrl and GroupId are NOT NULL, so StoreHmac must supply
                    // values for all three. The other columns accept NULL, and
                    // GetSimpleEnrollmentEntity maps NULL to an empty string.
                    cmd.CommandText = @"CREATE TABLE[EnrollmentSettings] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [DeviceUdid] NVARCHAR NOT NULL,[ServerUrl] NVARCHAR NOT NULL, [GroupId] NVARCHAR NOT NULL,[EmailId] NVARCHAR,[AWHMACKey] NVARCHAR, [UserId] NVARCHAR,[UserName] NVARCHAR,[StatusCode] NVARCHAR,[AWAuthenticationToken] NVARCHAR);";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created EnrollmentSettings");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    // GatewayUuId is a surrogate key generated on each SaveGatewayEntity call;
                    // Uuid holds gateway.uuid.
                    cmd.CommandText = @"CREATE TABLE Gateway([GatewayUuId] GUID PRIMARY KEY NOT NULL, [Uuid]  GUID NOT NULL , [OgUuid]  GUID NOT NULL,[DeviceUdId] NVARCHAR NOT NULL, [Version] NVARCHAR NOT NULL, [Name] NVARCHAR, [Host] NVARCHAR NOT NULL, Port INTEGER NOT NULL, [UpdateTime] DateTime NOT NULL);";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created Gateway");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Certificates point at their gateway through GatewayUuId. Because enforcement
                    // is off, the delete methods remove certificates before gateways explicitly.
                    cmd.CommandText = @"CREATE TABLE GatewayCertificates(CertificateId INTEGER PRIMARY KEY AUTOINCREMENT, CertHash NVARCHAR, CertData BLOB , [Active] INTEGER,  [UpdateTime] DateTime NOT NULL, [ValidFrom] DateTime NOT NULL, [ValidUpto] DateTime NOT NULL, [GatewayUuId] GUID NOT NULL, FOREIGN KEY(GatewayUuId) REFERENCES Gateway(GatewayUuId));";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created GatewayCertificates");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    // One row per saved rule set; GetDtrSetUuidVersion reads Uuid and Version back
                    // by device and OgUuid.
                    cmd.CommandText = @"CREATE TABLE DeviceTrafficRuleSet([DeviceTrafficRulesetId] INTEGER PRIMARY KEY AUTOINCREMENT, [DeviceUdId] NVARCHAR NOT NULL, [Uuid]  GUID NOT NULL, [OgUuid]  GUID NOT NULL, [Version] NVARCHAR NOT NULL, [Name] NVARCHAR, [DefaultAction] VARCHAR NOT NULL, [TunnelMode] VARCHAR NOT NULL, [UpdateTime] DateTime NOT NULL);";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created DeviceTrafficRuleSet");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"CREATE TABLE Authentication([authenticationid] INTEGER PRIMARY KEY AUTOINCREMENT, [oguuid]  GUID NOT NULL, [type] VARCHAR NOT NULL, [key] VARCHAR NOT NULL, [value] NVARCHAR NOT NULL);";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created Authentication");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    // StoreScepEntity appends rows here and GetScepEntity returns the first one.
                    cmd.CommandText = @"CREATE TABLE SCEPDETAILS([SCEPID] INTEGER PRIMARY KEY AUTOINCREMENT, [OgUuid] GUID NOT NULL, [DeviceUdid] NVARCHAR NOT NULL, [Issuer] NVARCHAR NOT NULL, [OneTimeTokenUrl] NVARCHAR NOT NULL,[ScepCertificateUrl] NVARCHAR NOT NULL);";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created SCEPDETAILS");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"CREATE TABLE META([METAID] INTEGER PRIMARY KEY AUTOINCREMENT, [ConfigName] NVARCHAR NOT NULL, [OgUuid] GUID NOT NULL, [Uuid] GUID NOT NULL, [Version] NVARCHAR NOT NULL, [Name] NVARCHAR NOT NULL);";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created META Table");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Keyed by the configuration's own Uuid, so saving the same configuration
                    // twice fails on the primary key.
                    cmd.CommandText = @"CREATE TABLE CONFIGURATION([Uuid]  GUID PRIMARY KEY NOT NULL , [OgUuid]  GUID NOT NULL, [DeviceUdId] NVARCHAR NOT NULL, [Version] NVARCHAR NOT NULL, [Name] NVARCHAR, [UpdateTime] DateTime NOT NULL);";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created CONFIGURATION Table");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Stores configuration settings as key/value rows. Besides the keys
                    // SaveConfigurationEntity writes, it holds JwtToken rows from SaveJWTToken and
                    // LastSyncTime rows from SaveLastSyncTime.
                    cmd.CommandText = @"CREATE TABLE CONFIGURATIONLOOKUP([LookupUuId] GUID PRIMARY KEY NOT NULL, [Key] NVARCHAR NOT NULL, [Value] NVARCHAR NOT NULL,  [ConfigurationUuid] GUID NOT NULL, FOREIGN KEY(ConfigurationUuid) REFERENCES Configuration(Uuid));";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created CONFIGURATIONLOOKUP Table");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    // No primary key, so repeated saves for one device add rows;
                    // GetClientCertificateEntity returns the last matching row it reads.
                    cmd.CommandText = @"CREATE TABLE ClientCertificates([OgUuid] NOT NULL, [DeviceUdId] GUID NOT NULL, [CertThumbPrint] NVARCHAR NOT NULL, CertData BLOB , [SubjectName] NVARCHAR NOT NULL, [CertificatePassword] NVARCHAR NOT NULL, [UpdateTime] DateTime NOT NULL, [ValidFrom] DateTime NOT NULL, [ValidUpto] DateTime NOT NULL);";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created ClientCertificates Table");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Records schema versions; InitDB writes 2.0 right after this table is
                    // created.
                    cmd.CommandText = @"CREATE TABLE DatabaseUpgradeHistory([DatabaseUpgradeHistoryId] INTEGER PRIMARY KEY AUTOINCREMENT, [CreatedOn] DateTime NOT NULL, [UpdateVersion] NVARCHAR NOT NULL);";
                    cmd.ExecuteNonQuery();
                }
                Logger.DebugLog("Successfully Created DatabaseUpgradeHistory Table");

                #endregion
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CreateDBTables");
            }
            return returnValue;
        }

        #region Tunnel Enrollment DB Operations

        /// <summary>
        /// Clears the data tables through CleanupDBData and, only if that fully succeeds, removes
        /// the enrollment-related values from the tunnel's registry key. A missing key or value is
        /// skipped. A registry exception, such as denied write access, is logged and returns false,
        /// even though the tables are already empty.
        /// </summary>
        public bool DeleteEnrollmentData()
        {
            bool retVal = false;

            try
            {
                RegistryKey key = null;

                // The database goes first; if any delete fails, the registry values are left
                // untouched.
                retVal = CleanupDBData();

                if (retVal)
                {
                    using (key = Registry.LocalMachine.OpenSubKey(REGISTRYLOCATION, true))
                    {
                        if (key != null)
                        {
                            // Each value is checked before deletion because the one-argument
                            // DeleteValue throws when the value does not exist.
                            if (key.GetValueNames().Contains(ENROLLMENTSTATUS))
                                key.DeleteValue(ENROLLMENTSTATUS);

                            if (key.GetValueNames().Contains(COSTOMCONFIG))
                                key.DeleteValue(COSTOMCONFIG);

                            if (key.GetValueNames().Contains(DEVICETRAFFICRULES))
                                key.DeleteValue(DEVICETRAFFICRULES);

                            if (key.GetValueNames().Contains(TUNNELCONFIG))
                                key.DeleteValue(TUNNELCONFIG);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                Log.LogException(ex, "DeleteEnrollmentData");
            }
            return retVal;
        }

        #region v1 Changes

        /// <summary>
        /// Reads the HMAC from the first EnrollmentSettings row via GetSimpleEnrollmentEntity;
        /// empty when there is no row or the read fails.
        /// </summary>
        public string GetHmac()
        {
            string hmac = String.Empty;
            var result = GetSimpleEnrollmentEntity();
            if (result != null && result.enrollmentEntity != null)
            {
                hmac = result.enrollmentEntity.AWHMACKey;
            }
            return hmac;
        }

        #endregion

        #region V2 Changes

        /// <summary>
        /// Returns ServerUrl from the last row the query yields, or empty when the table is empty
        /// or the query fails. With several enrollment rows the loop overwrites until the final
        /// one, unlike GetSimpleEnrollmentEntity, which stops at the first.
        /// </summary>
        public string GetServerName()
        {
            string serverName = string.Empty;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"select ServerUrl from EnrollmentSettings;";
                    cmd.Parameters.Clear();
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            serverName = reader.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetServerName");
            }
            return serverName;
        }

        /// <summary>
        /// Uses GetServerName's last-row rule on the AWHMACKey column, whereas GetHmac reads the
        /// first row's value.
        /// </summary>
        public string GetHmacV2()
        {
            string hmac = string.Empty;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"select [AWHMACKey] from ENROLLMENTSETTINGS;";
                    cmd.Parameters.Clear();
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            hmac = reader.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetHmacV2");
            }
            return hmac;
        }

        /// <summary>
        /// Saves an HMAC by inserting a new EnrollmentSettings row for this device. The device id
        /// comes from the registry helper, falling back to the device_id entry of
        /// VPNCommon.Configuration. A blank HMAC, or no id from either source, returns false with
        /// nothing written.
        /// </summary>
        public bool StoreHmac(string hmac)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(hmac))
                {
                    Logger.DebugLog("Tunnel::StoreHmac Hmac is empty");
                    return false;
                }

                var config = VPNCommon.Configuration.GetInstance();
                var deviceUdid = RegistryHelper.GetDeviceUdidFromRegistry();
                // Example: if the registry returns a blank id, config["device_id"] is used; if
                // that is blank too, the next check stops the save.
                deviceUdid = string.IsNullOrWhiteSpace(deviceUdid) ? config["device_id"] : deviceUdid;

                if (string.IsNullOrWhiteSpace(deviceUdid))
                {
                    Logger.DebugLog("Tunnel::StoreHmac deviceUdid is empty");
                    return false;
                }

                // Writes through DatabaseHelper.Instance, so it uses the singleton's connection.
                var db = DatabaseHelper.Instance;
                // groupId and serverUrl get fixed strings because their columns are NOT NULL; the
                // other enrollment fields are left unset.
                var entity = new Enrollment.Entity.SimpleEnrollmentEntityResponseExt
                {
                    groupId = "dummyGroupId",
                    serverUrl = "dummyServerUrl",
                    enrollmentEntity = new Enrollment.Entity.SimpleEnrollmentEntityResponse()
                };

                entity.enrollmentEntity.AWHMACKey = hmac;
                entity.deviceUdid = deviceUdid;

                // Each call inserts another row rather than updating one, and the save also
                // creates the device's JwtToken lookup entry through SaveJWTToken.
                var returnValue = db.SaveSimpleEnrollmentSettings(entity);

                Logger.TraceLog("Tunnel::StoreHmac {0}", returnValue);

                return returnValue;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, "Tunnel::StoreHmac.");
                return false;
            }
        }

        /// <summary>
        /// Maps the first EnrollmentSettings row into a response object and stops; returns null
        /// when the table is empty or the read fails. The three NOT NULL columns are read directly,
        /// and the six nullable ones become empty strings when NULL.
        /// </summary>
        public SimpleEnrollmentEntityResponseExt GetSimpleEnrollmentEntity()
        {
            SimpleEnrollmentEntityResponseExt entity = null;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT [DeviceUdid], [ServerUrl], [GroupId], " +
                                        "[EmailId] , [AWHMACKey], [UserId] , " +
                                        "[UserName], [StatusCode], [AWAuthenticationToken] " +
                                        "FROM ENROLLMENTSETTINGS;";
                    cmd.Parameters.Clear();
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entity = new SimpleEnrollmentEntityResponseExt();
                            entity.enrollmentEntity = new SimpleEnrollmentEntityResponse();
                            entity.deviceUdid = reader.GetString(0);
                            entity.serverUrl = reader.GetString(1);
                            entity.groupId = reader.GetString(2);

                            entity.emailId = reader.IsDBNull(3) ? String.Empty : reader.GetString(3);
                            entity.enrollmentEntity.AWHMACKey = reader.IsDBNull(4) ? String.Empty : reader.GetString(4);
                            entity.enrollmentEntity.UserId = reader.IsDBNull(5) ? String.Empty : reader.GetString(5);
                            entity.enrollmentEntity.Username = reader.IsDBNull(6) ? String.Empty : reader.GetString(6);
                            entity.enrollmentEntity.StatusCode = reader.IsDBNull(7) ? String.Empty : reader.GetString(7);
                            entity.enrollmentEntity.AWAuthenticationToken = reader.IsDBNull(8) ? String.Empty : reader.GetString(8);
                            // break keeps the first row, so rows added by later saves are ignored
                            // here.
                            break;
                        }
                    }
                    Log.DebugLog("GetSimpleEnrollmentEntity is empty {0}", entity == null);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetSimpleEnrollmentEntity");
            }
            return entity;
        }

        /// <summary>
        /// Inserts one EnrollmentSettings row from the entity, then creates an empty JwtToken entry
        /// for the device. entity and its enrollmentEntity must be non-null; otherwise the property
        /// access throws and the method returns false.
        /// </summary>
        public bool SaveSimpleEnrollmentSettings(SimpleEnrollmentEntityResponseExt entity)
        {
            bool retVal = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"INSERT INTO ENROLLMENTSETTINGS(" +
                                       "DeviceUdid, " +
                                       "ServerUrl, " +
                                       "GroupId, " +
                                       "EmailId , " +
                                       "AWHMACKey, " +
                                       "UserId , " +
                                       "UserName, " +
                                       "StatusCode, " +
                                       "AWAuthenticationToken) " +
                                       "VALUES(" +
                                       "@DeviceUdid, " +
                                       "@ServerUrl, " +
                                       "@GroupId, " +
                                       "@EmailId , " +
                                       "@AWHMACKey, " +
                                       "@UserId , " +
                                       "@UserName, " +
                                       "@StatusCode, " +
                                       "@AWAuthenticationToken);";
                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    DbParameter param3 = cmd.CreateParameter();
                    DbParameter param4 = cmd.CreateParameter();
                    DbParameter param5 = cmd.CreateParameter();
                    DbParameter param6 = cmd.CreateParameter();
                    DbParameter param7 = cmd.CreateParameter();
                    DbParameter param8 = cmd.CreateParameter();
                    DbParameter param9 = cmd.CreateParameter();

                    param1.ParameterName = "@DeviceUdid";
                    param2.ParameterName = "@ServerUrl";
                    param3.ParameterName = "@GroupId";
                    param4.ParameterName = "@EmailId";
                    param5.ParameterName = "@AWHMACKey";
                    param6.ParameterName = "@UserId";
                    param7.ParameterName = "@UserName";
                    param8.ParameterName = "@StatusCode";
                    param9.ParameterName = "@AWAuthenticationToken";

                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);
                    cmd.Parameters.Add(param3);
                    cmd.Parameters.Add(param4);
                    cmd.Parameters.Add(param5);
                    cmd.Parameters.Add(param6);
                    cmd.Parameters.Add(param7);
                    cmd.Parameters.Add(param8);
                    cmd.Parameters.Add(param9);

                    // Parameters bind by name, so the order in which values are assigned after Add
                    // does not matter.
                    param1.Value = entity.deviceUdid;
                    param2.Value = entity.serverUrl;
                    param3.Value = entity.groupId;
                    param4.Value = entity.emailId;
                    param5.Value = entity.enrollmentEntity.AWHMACKey;
                    param6.Value = entity.enrollmentEntity.UserId;
                    param7.Value = entity.enrollmentEntity.Username;
                    param8.Value = entity.enrollmentEntity.StatusCode;
                    param9.Value = entity.enrollmentEntity.AWAuthenticationToken;

                    cmd.ExecuteNonQuery();

                    Logger.DebugLog($"Initializing JWT Token entry in DB");
                    // Runs after the insert on the same connection. Its result is not checked, so
                    // the method returns true once the enrollment row exists.
                    SaveJWTToken(String.Empty, entity.deviceUdid);

                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveSimpleEnrollmentSettings");
            }
            return retVal;
        }

        /// <summary>
        /// Device id from the last EnrollmentSettings row, or empty when there are no rows or the
        /// query fails.
        /// </summary>
        public string GetDeviceUdId()
        {
            string deviceUdid = string.Empty;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [DeviceUdId] from EnrollmentSettings;";
                    cmd.Parameters.Clear();
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            deviceUdid = reader.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetDeviceUUID");
            }
            return deviceUdid;
        }

        /// <summary>
        /// Finds the device's configuration Uuid (the last matching CONFIGURATION row) and returns
        /// its JwtToken value, or empty when there is none. With no configuration the Guid stays
        /// empty and the lookup still runs against the empty Guid. That matches the entry
        /// SaveJWTToken creates when it also finds no configuration.
        /// </summary>
        public string GetDeviceJwtToken(string deviceUdid)
        {
            string deviceJwt = string.Empty;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [Uuid] FROM CONFIGURATION WHERE [DeviceUdId]=@DeviceUdId;";
                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;
                    Guid uuid = Guid.Empty;
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            uuid = reader.GetGuid(0);
                        }
                    }

                    Log.DebugLog("GetDeviceJwtToken:: ConfigUuid {0} deviceudid {1}", uuid, deviceUdid);
                    // GetJwt's null, meaning no entry or a failed read, becomes an empty string
                    // here.
                    return GetJwt(uuid) ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetDeviceJwtToken");
            }
            return deviceJwt;
        }

        /// <summary>
        /// Reads a device's stored ETag from Lookup; userProfile selects the UserEtag key instead
        /// of Etag. Returns the last matching value, or empty when there is none or the query
        /// fails.
        /// </summary>
        public string GetEtag(string deviceUdid, bool userProfile)
        {
            string result = string.Empty;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [Value] FROM Lookup WHERE DeviceUdid=@DeviceUdid AND Key=@Key;";
                    cmd.Parameters.Clear();

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdid";
                    param2.ParameterName = "@Key";
                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);

                    param1.Value = deviceUdid;
                    param2.Value = userProfile ? "UserEtag" : "Etag";

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result = reader.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetEtag");
            }
            return result;
        }

        /// <summary>
        /// Upserts an ETag: a SELECT on the same device and key decides between INSERT and UPDATE
        /// on one reused command, and either statement returns true. Example: the first call for
        /// device D with userProfile false finds no Etag row and inserts one; a second call finds
        /// Key=Etag and updates its Value.
        /// </summary>
        public bool SaveEtag(string etag, string deviceUdid, bool userProfile)
        {
            bool retVal = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = @"SELECT [Key] FROM Lookup WHERE DeviceUdid=@DeviceUdid AND Key=@Key;";

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdid";
                    param2.ParameterName = "@Key";
                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);

                    param1.Value = deviceUdid;
                    param2.Value = userProfile ? "UserEtag" : "Etag";

                    string tempKey = string.Empty;
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tempKey = reader.GetString(0);
                        }
                    }

                    // The selected column is Key itself, which is never blank for a found row, so
                    // a blank result means no row exists.
                    if (string.IsNullOrWhiteSpace(tempKey))
                    {
                        // Clearing removes the old parameter objects, so new ones are created and
                        // bound for the INSERT.
                        cmd.Parameters.Clear();
                        cmd.CommandText = @"INSERT INTO Lookup(DeviceUdid, Key, Value) VALUES(@DeviceUdid, @Key, @Value);";

                        param1 = cmd.CreateParameter();
                        param2 = cmd.CreateParameter();
                        DbParameter param3 = cmd.CreateParameter();
                        param1.ParameterName = "@DeviceUdid";
                        param2.ParameterName = "@Key";
                        param3.ParameterName = "@Value";
                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);

                        param1.Value = deviceUdid;
                        param2.Value = userProfile ? "UserEtag" : "Etag";
                        param3.Value = etag;

                        cmd.ExecuteNonQuery();
                        retVal = true;
                    }
                    else
                    {
                        // The UPDATE changes every row for this device and key if more than one
                        // exists.
                        cmd.Parameters.Clear();
                        cmd.CommandText = @"UPDATE Lookup SET Value=@Value WHERE DeviceUdid=@DeviceUdid AND Key=@Key;";

                        param1 = cmd.CreateParameter();
                        param2 = cmd.CreateParameter();
                        DbParameter param3 = cmd.CreateParameter();
                        param1.ParameterName = "@DeviceUdid";
                        param2.ParameterName = "@Key";
                        param3.ParameterName = "@Value";
                        cmd.Parameters.Add(param1);
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);

                        param1.Value = deviceUdid;
                        param2.Value = userProfile ? "UserEtag" : "Etag";
                        param3.Value = etag;

                        cmd.ExecuteNonQuery();
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveEtag");
            }

            return retVal;
        }

        /// <summary>
        /// Returns the first JwtToken value for the configuration, which may be an empty token, or
        /// null when there is none or the read fails.
        /// </summary>
        private string GetJwt(Guid uuid)
        {
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = @"SELECT [Value] FROM CONFIGURATIONLOOKUP WHERE ConfigurationUuid=@ConfigurationUuid AND [Key]=@Key;";

                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@ConfigurationUuid";
                    cmd.Parameters.Add(param1);
                    param1.Value = uuid;

                    DbParameter param2 = cmd.CreateParameter();
                    param2.ParameterName = "@Key";
                    cmd.Parameters.Add(param2);
                    param2.Value = "JwtToken";

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Log.DebugLog("IsJwtTokenEntryExist Found {0}", !string.IsNullOrEmpty(reader.GetString(0)));
                            return reader.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "IsJwtTokenEntryExist");
            }

            return null;
        }

        /// <summary>
        /// Updates the JwtToken entry of the device's configuration or creates one. Existence is
        /// judged by GetJwt, so an entry holding an empty token is updated rather than
        /// duplicated. The update branch changes every JwtToken row of that configuration.
        /// </summary>
        public bool SaveJWTToken(string jwtToken, string deviceUdid)
        {
            bool returnValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = @"SELECT [Uuid] FROM CONFIGURATION WHERE [DeviceUdId]=@DeviceUdId;";
                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;

                    // If the device has no CONFIGURATION row, the Guid stays empty and the entry
                    // is filed under the empty Guid. Foreign keys are not enforced, so the insert
                    // is accepted.
                    Guid uuid = Guid.Empty;
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            uuid = reader.GetGuid(0);
                        }
                    }

                    Log.DebugLog("SaveJWTToken:: ConfigUuid {0}", uuid);
                    // A failed read in GetJwt also returns null and leads to an insert.
                    if (GetJwt(uuid) == null)
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = @"INSERT INTO CONFIGURATIONLOOKUP(LookupUuId, [Key], [Value], ConfigurationUuid) VALUES(@LookupUuId, @Key, @Value, @ConfigurationUuid);";

                        // Each lookup row gets its own random LookupUuId as its primary key.
                        var lookupUuid = Guid.NewGuid().ToString();

                        DbParameter param2 = cmd.CreateParameter();
                        DbParameter param3 = cmd.CreateParameter();
                        DbParameter param4 = cmd.CreateParameter();
                        DbParameter param5 = cmd.CreateParameter();
                        param2.ParameterName = "@LookupUuId";
                        param3.ParameterName = "@ConfigurationUuid";
                        param4.ParameterName = "@Key";
                        param5.ParameterName = "@Value";
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);
                        cmd.Parameters.Add(param5);

                        param2.Value = lookupUuid;
                        param3.Value = uuid;
                        param4.Value = "JwtToken";
                        param5.Value = jwtToken;

                        cmd.ExecuteNonQuery();
                        returnValue = true;

                        Log.DebugLog("SaveJWTToken:: Created");
                    }
                    else
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = @"UPDATE CONFIGURATIONLOOKUP SET [Value]=@Value WHERE ConfigurationUuid=@ConfigurationUuid AND Key=@Key;";

                        DbParameter param2 = cmd.CreateParameter();
                        DbParameter param3 = cmd.CreateParameter();
                        DbParameter param4 = cmd.CreateParameter();
                        param2.ParameterName = "@ConfigurationUuid";
                        param3.ParameterName = "@Key";
                        param4.ParameterName = "@Value";
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);

                        param2.Value = uuid;
                        param3.Value = "JwtToken";
                        param4.Value = jwtToken;

                        cmd.ExecuteNonQuery();
                        returnValue = true;

                        Log.DebugLog("SaveJWTToken:: Updated");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveJWTToken");
            }
            return returnValue;
        }

        /// <summary>
        /// Inserts one SCEPDETAILS row from entity and its ScepEntity, both of which must be
        /// non-null. Each call adds a row; only CleanupDBData removes them.
        /// </summary>
        public bool StoreScepEntity(ScepProfileEntityExt entity)
        {
            bool returnValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"INSERT INTO SCEPDETAILS(OgUuid, DeviceUdid, Issuer, OneTimeTokenUrl,ScepCertificateUrl) " +
                                            "values (@OgUuid, @DeviceUdid, @Issuer, @OneTimeTokenUrl, @ScepCertificateUrl);";

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    DbParameter param3 = cmd.CreateParameter();
                    DbParameter param4 = cmd.CreateParameter();
                    DbParameter param5 = cmd.CreateParameter();

                    param1.ParameterName = "@OgUuid";
                    param2.ParameterName = "@DeviceUdid";
                    param3.ParameterName = "@Issuer";
                    param4.ParameterName = "@OneTimeTokenUrl";
                    param5.ParameterName = "@ScepCertificateUrl";

                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);
                    cmd.Parameters.Add(param3);
                    cmd.Parameters.Add(param4);
                    cmd.Parameters.Add(param5);

                    param1.Value = entity.OgId;
                    param2.Value = entity.DeviceUdId;
                    param3.Value = entity.ScepEntity.Issuer;
                    param4.Value = entity.ScepEntity.OneTimeTokenUrl;
                    param5.Value = entity.ScepEntity.ScepCertificateUrl;

                    cmd.ExecuteNonQuery();
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "StoreScepEntity");
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the first SCEPDETAILS row, or null when the table is empty or a read fails.
        /// </summary>
        public ScepProfileEntityExt GetScepEntity()
        {
            ScepProfileEntityExt entity = null;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "select OgUuid, DeviceUdId, Issuer, OneTimeTokenUrl,ScepCertificateUrl from SCEPDETAILS;";
                    cmd.Parameters.Clear();
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            entity = new ScepProfileEntityExt();
                            entity.ScepEntity = new ScepProfileEntity();

                            entity.OgId = reader.GetString(0);
                            entity.DeviceUdId = reader.GetString(1);
                            entity.ScepEntity.Issuer = reader.GetString(2);
                            entity.ScepEntity.OneTimeTokenUrl = reader.GetString(3);
                            entity.ScepEntity.ScepCertificateUrl = reader.GetString(4);

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetScepEntity");
            }
            return entity;
        }

        /// <summary>
        /// Inserts one Gateway row under a new surrogate GatewayUuId, then one GatewayCertificates
        /// row per TLS certificate, all on one reused command and without a transaction. A
        /// certificate that fails to decode stops the loop; rows already written stay and the
        /// method returns false.
        /// </summary>
        public bool SaveGatewayEntity(Gateway gateway, string deviceUdid)
        {
            bool retValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"INSERT INTO Gateway(GatewayUuId, Uuid, OgUuid, DeviceUdId, Version, Name, Host, Port, UpdateTime) " +
                                             "VALUES(@GatewayUuId, @Uuid, @OgUuid, @DeviceUdId, @Version, @Name, @Host, @Port, @UpdateTime);";

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    DbParameter param3 = cmd.CreateParameter();
                    DbParameter param4 = cmd.CreateParameter();
                    DbParameter param5 = cmd.CreateParameter();
                    DbParameter param6 = cmd.CreateParameter();
                    DbParameter param7 = cmd.CreateParameter();
                    DbParameter param8 = cmd.CreateParameter();
                    DbParameter param9 = cmd.CreateParameter();

                    param1.ParameterName = "@GatewayUuId";
                    param2.ParameterName = "@Uuid";
                    param3.ParameterName = "@OgUuid";
                    param4.ParameterName = "@DeviceUdId";
                    param5.ParameterName = "@Version";
                    param6.ParameterName = "@Name";
                    param7.ParameterName = "@Host";
                    param8.ParameterName = "@Port";
                    param9.ParameterName = "@UpdateTime";

                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);
                    cmd.Parameters.Add(param3);
                    cmd.Parameters.Add(param4);
                    cmd.Parameters.Add(param5);
                    cmd.Parameters.Add(param6);
                    cmd.Parameters.Add(param7);
                    cmd.Parameters.Add(param8);
                    cmd.Parameters.Add(param9);

                    // The generated id is later read back from param1.Value to link each
                    // certificate row to this gateway.
                    param1.Value = Guid.NewGuid();
                    param2.Value = gateway.uuid;
                    param3.Value = gateway.og_uuid;
                    param4.Value = deviceUdid;
                    param5.Value = gateway.version;
                    param6.Value = gateway.name;
                    param7.Value = gateway.host;
                    param8.Value = gateway.port;
                    // UpdateTime uses local time, unlike RecordDatabaseUpgrade, which stores UTC.
                    param9.Value = DateTime.Now;

                    cmd.ExecuteNonQuery();

                    // Clearing the parameters and replacing the text turns the same command from
                    // the gateway insert into the certificate insert.
                    foreach (var cert in gateway.tls_server_certificates)
                    {
                        cmd.Parameters.Clear();
                        // The certificate text is Base64-decoded to bytes and parsed. Only the
                        // thumbprint, active flag and validity dates are stored, so CertData stays
                        // empty.
                        X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(cert.certificate),
                                                                     string.Empty); // only public certificate in PEM format.. needs to be converted to certificate

                        cmd.CommandText = @"INSERT INTO GatewayCertificates(GatewayUuId, CertHash, Active, UpdateTime, ValidFrom, ValidUpto) " +
                                                 "VALUES(@GatewayUuId, @CertHash, @Active, @UpdateTime, @ValidFrom, @ValidUpto);";

                        DbParameter certParam1 = cmd.CreateParameter();
                        DbParameter certParam2 = cmd.CreateParameter();
                        DbParameter certParam3 = cmd.CreateParameter();
                        DbParameter certParam4 = cmd.CreateParameter();
                        DbParameter certParam5 = cmd.CreateParameter();
                        DbParameter certParam6 = cmd.CreateParameter();

                        certParam1.ParameterName = "@GatewayUuId";
                        certParam2.ParameterName = "@CertHash";
                        certParam3.ParameterName = "@Active";
                        certParam4.ParameterName = "@UpdateTime";
                        certParam5.ParameterName = "@ValidFrom";
                        certParam6.ParameterName = "@ValidUpto";

                        cmd.Parameters.Add(certParam1);
                        cmd.Parameters.Add(certParam2);
                        cmd.Parameters.Add(certParam3);
                        cmd.Parameters.Add(certParam4);
                        cmd.Parameters.Add(certParam5);
                        cmd.Parameters.Add(certParam6);

                        certParam1.Value = param1.Value;
                        certParam2.Value = certificate.Thumbprint;
                        certParam3.Value = cert.active;
                        certParam4.Value = DateTime.Now;
                        certParam5.Value = certificate.NotBefore;
                        certParam6.Value = certificate.NotAfter;

                        cmd.ExecuteNonQuery();
                    }
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveGatewayEntity");
            }

            return retValue;
        }

        /// <summary>
        /// Appends one ClientCertificates row with the thumbprint, subject name, password and
        /// validity dates from cert, plus the current local time; CertData is not written.
        /// </summary>
        public bool SaveClientCertificate(CertificateEntity cert, string deviceUdid, string ogUuid)
        {
            bool retValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    // The column list spells ogUuid in lower case; SQLite column names are
                    // case-insensitive, so it maps to OgUuid.
                    cmd.CommandText = @"INSERT INTO ClientCertificates([ogUuid], [DeviceUdId], [CertThumbPrint], [SubjectName],[CertificatePassword], [UpdateTime], [ValidFrom], [ValidUpto]) " +
                                             "VALUES(@OgUuid, @DeviceUdId, @CertThumbPrint, @SubjectName, @CertificatePassword, @UpdateTime,@ValidFrom ,@ValidUpto);";

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    DbParameter param3 = cmd.CreateParameter();
                    DbParameter param4 = cmd.CreateParameter();
                    DbParameter param5 = cmd.CreateParameter();
                    DbParameter param6 = cmd.CreateParameter();
                    DbParameter param7 = cmd.CreateParameter();
                    DbParameter param8 = cmd.CreateParameter();

                    param1.ParameterName = "@OgUuid";
                    param2.ParameterName = "@DeviceUdId";
                    param3.ParameterName = "@CertThumbPrint";
                    param4.ParameterName = "@SubjectName";
                    param5.ParameterName = "@CertificatePassword";
                    param6.ParameterName = "@UpdateTime";
                    param7.ParameterName = "@ValidFrom";
                    param8.ParameterName = "@ValidUpto";

                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);
                    cmd.Parameters.Add(param3);
                    cmd.Parameters.Add(param4);
                    cmd.Parameters.Add(param5);
                    cmd.Parameters.Add(param6);
                    cmd.Parameters.Add(param7);
                    cmd.Parameters.Add(param8);

                    param1.Value = ogUuid;
                    param2.Value = deviceUdid;
                    param3.Value = cert.CertificateThumbprint;
                    param4.Value = cert.CertificateName;
                    param5.Value = cert.CertificatePassword;
                    param6.Value = DateTime.Now;
                    param7.Value = cert.ValidFrom;
                    param8.Value = cert.ValidUpto;

                    cmd.ExecuteNonQuery();
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveClientCertificate");
            }

            return retValue;
        }

        /// <summary>
        /// Appends a DatabaseUpgradeHistory row stamped with the current UTC time; true once the
        /// insert runs.
        /// </summary>
        public bool RecordDatabaseUpgrade(string updateVersion)
        {
            bool retValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = @"INSERT INTO DatabaseUpgradeHistory([CreatedOn], [UpdateVersion]) " +
                                             "VALUES(@CreatedOn, @UpdateVersion);";

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();

                    param1.ParameterName = "@CreatedOn";
                    param2.ParameterName = "@UpdateVersion";

                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);

                    param1.Value = DateTime.UtcNow;
                    param2.Value = updateVersion;

                    cmd.ExecuteNonQuery();
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "RecordDatabaseUpgrade");
            }

            return retValue;
        }

        /// <summary>
        /// Returns UpdateVersion from the first row the query yields, or null when the table is
        /// empty or the query fails. The query has no ORDER BY, so with several history rows the
        /// result is whichever row SQLite returns first.
        /// </summary>
        public string GetDatabaseVersion()
        {
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [UpdateVersion] FROM DatabaseUpgradeHistory;";
                    cmd.Parameters.Clear();

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            return reader.GetString(0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetClientCertificateEntity");
            }

            return null;
        }

        /// <summary>
        /// Rebuilds a device's certificate details from ClientCertificates; null when nothing
        /// matches or the query fails. The loop keeps the last matching row, and the validity
        /// columns are read back as DateTime.
        /// </summary>
        public CertificateEntity GetClientCertificateEntity(string deviceUdid, string ogUuid)
        {
            CertificateEntity returnValue = null;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"select [CertThumbPrint], [SubjectName], [CertificatePassword], [ValidFrom], [ValidUpto] from ClientCertificates where DeviceUdid=@DeviceUdId;";
                    cmd.Parameters.Clear();

                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            returnValue = new CertificateEntity();
                            returnValue.CertificateThumbprint = reader.GetString(0);
                            returnValue.CertificateName = reader.GetString(1);
                            returnValue.CertificatePassword = reader.GetString(2);
                            returnValue.ValidFrom = reader.GetDateTime(3);
                            returnValue.ValidUpto = reader.GetDateTime(4);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetClientCertificateEntity");
            }

            return returnValue;
        }

        /// <summary>
        /// Removes every ClientCertificates row for the device; returns true once the statement
        /// runs, even if no row matched.
        /// </summary>
        public bool DeleteClientCertificate(string deviceUdid)
        {
            bool returnValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE from ClientCertificates WHERE DeviceUdId=@DeviceUdId;";
                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;

                    cmd.ExecuteNonQuery();
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteClientCertificate");
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the thumbprint and validity of every certificate linked to the device's gateways
        /// through the GatewayUuId join. The list is empty when nothing matches; if an error occurs
        /// mid-read, the rows already added are still returned.
        /// </summary>
        public List<CertificateEntity> GetServerCertificateEntity(string deviceUdid, string ogUuid)
        {
            List<CertificateEntity> returnValue = new List<CertificateEntity>();
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT GC.[CertHash], GC.[ValidFrom], GC.[ValidUpto] from Gateway G INNER JOIN GatewayCertificates GC ON G.GatewayUuId = GC.GatewayUuId WHERE G.DeviceUdid = @DeviceUdId;";
                    cmd.Parameters.Clear();

                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CertificateEntity entity = new CertificateEntity();
                            entity.CertificateThumbprint = reader.GetString(0);
                            entity.ValidFrom = reader.GetDateTime(1);
                            entity.ValidUpto = reader.GetDateTime(2);
                            returnValue.Add(entity);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetServerCertificateEntity");
            }

            return returnValue;
        }

        /// <summary>
        /// Asks sqlite_master whether a table with this name exists; true on a match, false when
        /// there is none or the query fails.
        /// </summary>
        public bool CheckTableExists(string tableName)
        {
            try
            {
                using (SQLiteCommand dbInspector = conn.CreateCommand())
                {
                    // The table name is bound as a parameter, so it never becomes part of the SQL
                    // text.
                    dbInspector.CommandText = @"SELECT [NAME] FROM sqlite_master WHERE [type]=@Type AND [name]=@Name;";
                    dbInspector.Parameters.Clear();

                    DbParameter param1 = dbInspector.CreateParameter();
                    param1.ParameterName = "@Name";
                    dbInspector.Parameters.Add(param1);
                    param1.Value = tableName;

                    DbParameter param2 = dbInspector.CreateParameter();
                    param2.ParameterName = "@Type";
                    dbInspector.Parameters.Add(param2);
                    param2.Value = "table";

                    using (SQLiteDataReader reader = dbInspector.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The row is accepted only if its name equals tableName when case is
                            // ignored.
                            if (tableName.Equals(reader[0]?.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                Log.DebugLog("Table {0} already exists. Not upgrading.", tableName);
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "CheckTableExists");
            }

            return false;
        }

        /// <summary>
        /// Inserts one DeviceTrafficRuleSet row for the device, stamped with local time; true once
        /// the insert runs.
        /// </summary>
        public bool SaveDeviceTrafficRuleSet(DeviceTrafficRuleSet dtrSet, string deviceUdid)
        {
            bool retValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"INSERT INTO DeviceTrafficRuleSet([DeviceUdId], [Uuid], [OgUuid], [Version], [Name], [DefaultAction], [TunnelMode], [UpdateTime]) " +
                                            "VALUES(@DeviceUdId, @UuId, @OgUuid , @Version, @Name, @DefaultAction, @TunnelMode, @UpdateTime);";

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    DbParameter param3 = cmd.CreateParameter();
                    DbParameter param4 = cmd.CreateParameter();
                    DbParameter param5 = cmd.CreateParameter();
                    DbParameter param6 = cmd.CreateParameter();
                    DbParameter param7 = cmd.CreateParameter();
                    DbParameter param8 = cmd.CreateParameter();

                    param1.ParameterName = "@DeviceUdId";
                    param2.ParameterName = "@UuId";
                    param3.ParameterName = "@OgUuid";
                    param4.ParameterName = "@Version";
                    param5.ParameterName = "@Name";
                    param6.ParameterName = "@DefaultAction";
                    param7.ParameterName = "@TunnelMode";
                    param8.ParameterName = "@UpdateTime";

                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);
                    cmd.Parameters.Add(param3);
                    cmd.Parameters.Add(param4);
                    cmd.Parameters.Add(param5);
                    cmd.Parameters.Add(param6);
                    cmd.Parameters.Add(param7);
                    cmd.Parameters.Add(param8);

                    // Values are assigned out of creation order, which is fine because parameters
                    // bind by name.
                    param2.Value = dtrSet.uuid;
                    param3.Value = dtrSet.og_uuid;
                    param1.Value = deviceUdid;
                    param4.Value = dtrSet.version;
                    param5.Value = dtrSet.name;
                    param6.Value = dtrSet.default_action;
                    param7.Value = dtrSet.tunnel_mode;
                    param8.Value = DateTime.Now;


                    cmd.ExecuteNonQuery();
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveDeviceTrafficRuleSet");
            }

            return retValue;
        }

        /// <summary>
        /// Inserts the CONFIGURATION row, then one CONFIGURATIONLOOKUP row per setting through a
        /// reused command. ConfigurationUuid stays fixed while LookupUuId, Key and Value change
        /// between executions. Four keys are always written; three more only when their value is
        /// non-null. Example: with trusted_network_detection and custom_configuration_xml null and
        /// domains set, five lookup rows are written. No transaction wraps the inserts, so a
        /// failure keeps the rows written before it.
        /// </summary>
        public bool SaveConfigurationEntity(Entity.Configuration config, string deviceUdid)
        {
            bool retValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"INSERT INTO CONFIGURATION([Uuid] , [OgUuid], [DeviceUdId] , [Version] , [Name], [UpdateTime]) " +
                                           "VALUES(@Uuid, @OgUuid, @DeviceUdId, @Version, @Name, @UpdateTime);";

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    DbParameter param3 = cmd.CreateParameter();
                    DbParameter param4 = cmd.CreateParameter();
                    DbParameter param5 = cmd.CreateParameter();
                    DbParameter param6 = cmd.CreateParameter();

                    param1.ParameterName = "@Uuid";
                    param2.ParameterName = "@OgUuid";
                    param3.ParameterName = "@DeviceUdId";
                    param4.ParameterName = "@Version";
                    param5.ParameterName = "@Name";
                    param6.ParameterName = "@UpdateTime";

                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);
                    cmd.Parameters.Add(param3);
                    cmd.Parameters.Add(param4);
                    cmd.Parameters.Add(param5);
                    cmd.Parameters.Add(param6);

                    param1.Value = config.uuid;
                    param2.Value = config.og_uuid;
                    param3.Value = deviceUdid;
                    param4.Value = config.version;
                    param5.Value = config.name;
                    param6.Value = DateTime.Now;

                    // Fails on the primary key if a configuration with this Uuid was already
                    // saved; nothing further is written in that case.
                    cmd.ExecuteNonQuery();

                    cmd.Parameters.Clear();

                    cmd.CommandText = @"INSERT INTO CONFIGURATIONLOOKUP(LookupUuId, [Key], [Value], ConfigurationUuid) VALUES(@LookupUuId, @Key, @Value, @ConfigurationUuid);";

                    DbParameter param7 = cmd.CreateParameter();
                    DbParameter param8 = cmd.CreateParameter();
                    DbParameter param9 = cmd.CreateParameter();
                    DbParameter param10 = cmd.CreateParameter();

                    param7.ParameterName = "@LookupUuId";
                    param8.ParameterName = "@ConfigurationUuid";
                    param9.ParameterName = "@Key";
                    param10.ParameterName = "@Value";

                    cmd.Parameters.Add(param7);
                    cmd.Parameters.Add(param8);
                    cmd.Parameters.Add(param9);
                    cmd.Parameters.Add(param10);

                    param7.Value = Guid.NewGuid().ToString();
                    param8.Value = param1.Value; // same as config.uuid

                    if (config.trusted_network_detection != null)
                    {
                        param9.Value = "TrustedNetworkDetection";
                        param10.Value = config.trusted_network_detection.ToString();
                        cmd.ExecuteNonQuery();
                    }

                    // A fresh LookupUuId before each execution keeps the lookup primary key
                    // unique.
                    param7.Value = Guid.NewGuid().ToString();
                    param9.Value = "EnhancedDomainResolution";
                    param10.Value = config.enhanced_domain_resolution.ToString();

                    cmd.ExecuteNonQuery();

                    param7.Value = Guid.NewGuid().ToString();
                    param9.Value = "IsUserProfileEnabled";
                    param10.Value = config.user_profile.ToString();


                    cmd.ExecuteNonQuery();

                    param7.Value = Guid.NewGuid().ToString();
                    param9.Value = "ApplicationIntegrityCheckEnabled";
                    param10.Value = config.application_integrity_check_enabled.ToString();


                    cmd.ExecuteNonQuery();

                    if (config.custom_configuration_xml != null)
                    {
                        param7.Value = Guid.NewGuid().ToString();
                        param9.Value = "custom_configuration_xml";
                        param10.Value = config.custom_configuration_xml;

                        cmd.ExecuteNonQuery();
                    }

                    param7.Value = Guid.NewGuid().ToString();
                    param9.Value = "sync_interval";
                    // Stored as text; GetSyncInterval returns this string unchanged.
                    param10.Value = config.sync_interval.ToString();

                    cmd.ExecuteNonQuery();

                    if (config.domains != null)
                    {
                        param7.Value = Guid.NewGuid().ToString();
                        param9.Value = "domains";
                        param10.Value = config.domains;

                        cmd.ExecuteNonQuery();
                    }

                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveGatewayEntity");
            }

            return retValue;
        }

        /// <summary>
        /// Empties every table except Lookup, one statement each, with children before parents:
        /// GatewayCertificates before Gateway, CONFIGURATIONLOOKUP before CONFIGURATION. The first
        /// failure stops the sequence, leaves the later tables untouched and returns false. ETags
        /// in Lookup survive; DeleteEtagSettings clears them.
        /// </summary>
        private bool CleanupDBData()
        {
            bool retValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM EnrollmentSettings;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted EnrollmentSettings data");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM GatewayCertificates;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted GatewayCertificates data");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM Gateway;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted Gateway data");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM DeviceTrafficRuleSet;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted DeviceTrafficRuleSet data");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM Authentication;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted Authentication");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM SCEPDETAILS;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted SCEPDETAILS");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM META;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted META");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM CONFIGURATIONLOOKUP;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted CONFIGURATIONLOOKUP");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM CONFIGURATION;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted CONFIGURATION");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE FROM ClientCertificates;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted ClientCertificates data");

                using (DbCommand cmd = conn.CreateCommand())
                {
                    // History is cleared as well, so GetDatabaseVersion returns null until a new
                    // upgrade row is recorded.
                    cmd.CommandText = @"DELETE FROM DatabaseUpgradeHistory;";
                    cmd.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted DatabaseUpgradeHistory data");

                retValue = true;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "CleanupDBData");
            }

            return retValue;
        }

        /// <summary>
        /// Returns the first DeviceTrafficRuleSet row matching the device and OgUuid as Uuid and
        /// Version strings; null when there is none or the query fails.
        /// </summary>
        public UuidVersion GetDtrSetUuidVersion(string ogUuid, string deviceUdid)
        {
            UuidVersion returnValue = null;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [Uuid], [Version] FROM DeviceTrafficRuleSet WHERE [DeviceUdid] = @DeviceUdid AND [OgUuid] = @OgUuid;";
                    cmd.Parameters.Clear();
                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdid";
                    param2.ParameterName = "@OgUuid";
                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);

                    param1.Value = deviceUdid;
                    param2.Value = ogUuid;

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            returnValue = new UuidVersion();
                            returnValue.Uuid = reader.GetString(0);
                            returnValue.Version = reader.GetString(1);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = null;
                Log.LogException(ex, "GetDtrSetUuidVersion");
            }
            return returnValue;
        }

        /// <summary>
        /// Same first-row lookup as GetDtrSetUuidVersion, applied to the Gateway table.
        /// </summary>
        public UuidVersion GetGatewayUuidVersion(string ogUuid, string deviceUdid)
        {
            UuidVersion returnValue = null;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [Uuid],[Version] FROM Gateway WHERE [DeviceUdid] = @DeviceUdid AND [OgUuid] = @OgUuid;";
                    cmd.Parameters.Clear();

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdid";
                    param2.ParameterName = "@OgUuid";
                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);

                    param1.Value = deviceUdid;
                    param2.Value = ogUuid;

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            returnValue = new UuidVersion();
                            returnValue.Uuid = reader.GetString(0);
                            returnValue.Version = reader.GetString(1);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = null;
                Log.LogException(ex, "GetGatewayUuidVersion");
            }
            return returnValue;
        }

        /// <summary>
        /// Same first-row lookup as GetDtrSetUuidVersion, applied to the CONFIGURATION table.
        /// </summary>
        public UuidVersion GetConfigUuidVersion(string ogUuid, string deviceUdid)
        {
            UuidVersion returnValue = null;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [Uuid],[Version] FROM CONFIGURATION WHERE [DeviceUdid] = @DeviceUdid AND [OgUuid] = @OgUuid;";
                    cmd.Parameters.Clear();

                    DbParameter param1 = cmd.CreateParameter();
                    DbParameter param2 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdid";
                    param2.ParameterName = "@OgUuid";
                    cmd.Parameters.Add(param1);
                    cmd.Parameters.Add(param2);

                    param1.Value = deviceUdid;
                    param2.Value = ogUuid;

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            returnValue = new UuidVersion();
                            returnValue.Uuid = reader.GetString(0);
                            returnValue.Version = reader.GetString(1);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                returnValue = null;
                Log.LogException(ex, "GetConfigUuidVersion");
            }
            return returnValue;
        }

        /// <summary>
        /// Empties GatewayCertificates and then Gateway completely, swapping CommandText on a
        /// single command; true once both statements run.
        /// </summary>
        public bool DeleteGatewayEntity(string deviceUdid)
        {
            bool returnValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE from GatewayCertificates;";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = @"DELETE from Gateway;";

                    cmd.ExecuteNonQuery();
                    returnValue = true;
                }

                Log.DebugLog("DeleteGatewayEntity:: Cleared GatewayCertificates and Gateway");
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteGatewayEntity");
            }
            return returnValue;
        }

        /// <summary>
        /// Deletes the device's gateway certificates, then its gateways. The order matters: the
        /// first statement finds certificates through the Gateway rows, which would already be gone
        /// if the second ran first. Returns true only if both statements ran; &amp; on two bools
        /// evaluates both flags.
        /// </summary>
        public bool DeleteGatewayDetailsByDeviceUdid(string deviceUdid)
        {
            bool returnValue = false;
            bool returnValue1 = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE from GatewayCertificates WHERE GatewayUuId IN (SELECT GatewayUuId FROM Gateway WHERE DeviceUdid = @DeviceUdId);";
                    cmd.Parameters.Clear();
                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;

                    cmd.ExecuteNonQuery();
                    returnValue = true;
                }

                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE from Gateway WHERE DeviceUdid = @DeviceUdId;";
                    cmd.Parameters.Clear();
                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;

                    cmd.ExecuteNonQuery();
                    returnValue1 = true;
                }

                Log.DebugLog("DeleteGatewayEntity::Cleared GatewayCertificates and Gateway for [{0}]", deviceUdid);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteGatewayEntity");
            }
            return returnValue & returnValue1;
        }

        /// <summary>
        /// Empties EnrollmentSettings for every device.
        /// </summary>
        public bool DeleteEnrollmentSettings()
        {
            bool returnValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE from EnrollmentSettings;";

                    cmd.ExecuteNonQuery();
                    returnValue = true;
                    Log.DebugLog("Deleted EnrollmentSettings data");
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteEnrollmentSettings");
            }
            return returnValue;
        }

        /// <summary>
        /// Empties the whole Lookup table, removing both Etag and UserEtag entries for all devices.
        /// </summary>
        public bool DeleteEtagSettings()
        {
            bool returnValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE from Lookup";

                    cmd.ExecuteNonQuery();
                    returnValue = true;
                    Log.DebugLog("Deleted Lookup data");

                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteEtagSettings");
            }
            return returnValue;
        }

        /// <summary>
        /// Deletes only this device's traffic rule sets.
        /// </summary>
        public bool DeleteDeviceTrafficRuleSet(string deviceUdid)
        {
            bool retValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE from DeviceTrafficRuleSet Where DeviceUdid=@DeviceUdid;";
                    DbParameter param = cmd.CreateParameter();
                    param.ParameterName = "@DeviceUdid";
                    cmd.Parameters.Add(param);
                    param.Value = deviceUdid;
                    cmd.ExecuteNonQuery();
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteDeviceTrafficRuleSet");
            }
            return retValue;
        }

        /// <summary>
        /// Empties CONFIGURATIONLOOKUP for every configuration, which also drops the JwtToken and
        /// LastSyncTime entries, then deletes this device's CONFIGURATION rows. returnValue is
        /// already true after the first statement, and the catch does not reset it.
        /// </summary>
        public bool DeleteConfigurationEntity(string deviceUdid)
        {
            bool returnValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE from CONFIGURATIONLOOKUP;";
                    cmd.ExecuteNonQuery();
                    returnValue = true;
                }
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"DELETE from CONFIGURATION WHERE DeviceUdId=@DeviceUdId;";
                    DbParameter param = cmd.CreateParameter();
                    param.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param);
                    param.Value = deviceUdid;
                    cmd.ExecuteNonQuery();
                    returnValue = true;
                }
                Log.DebugLog("DeleteConfigurationEntity done.");
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteConfigurationEntity");
            }
            return returnValue;
        }

        /// <summary>
        /// Combines the first enrollment row with the last sync time into UI data. With no
        /// enrollment row, GetSimpleEnrollmentEntity returns null and the member access throws, so
        /// the result is null.
        /// </summary>
        public UIEnrollmentInfo GetEnrollmentInfo()
        {
            UIEnrollmentInfo uiEnrollmentInfo = null;
            SimpleEnrollmentEntityResponseExt entity = null;
            try
            {
                entity = GetSimpleEnrollmentEntity();
                uiEnrollmentInfo = new UIEnrollmentInfo();
                uiEnrollmentInfo.ServerUrl = entity.serverUrl;
                uiEnrollmentInfo.GroupId = entity.groupId;
                uiEnrollmentInfo.UserName = entity.enrollmentEntity.Username;
                uiEnrollmentInfo.LastUpdate = GetLastSyncTime(entity.deviceUdid);
            }
            catch (Exception ex)
            {
                uiEnrollmentInfo = null;
                Log.LogException(ex, "GetEnrollmentInfo");
            }
            return uiEnrollmentInfo;
        }

        /// <summary>
        /// Finds the device's configuration Uuid, then parses its LastSyncTime lookup value.
        /// Returns DateTime.MinValue when there is no configuration or no entry, or when parsing
        /// fails. SaveLastSyncTime writes the value with DateTime.ToString() and this reads it with
        /// DateTime.Parse, both in the current culture, so the round trip holds only while the
        /// culture stays the same. The default format also drops fractions of a second.
        /// </summary>
        public DateTime GetLastSyncTime(string deviceUdid)
        {
            DateTime result = DateTime.MinValue;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [Uuid] FROM CONFIGURATION WHERE [DeviceUdId]=@DeviceUdId;";

                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;

                    Guid uuid = Guid.Empty;
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            uuid = reader.GetGuid(0);
                        }
                    }

                    // With no configuration row, the lookup is skipped and MinValue is returned.
                    if (uuid != Guid.Empty)
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = @"SELECT Value FROM CONFIGURATIONLOOKUP WHERE ConfigurationUuid=@ConfigurationUuid and Key='LastSyncTime';";

                        DbParameter param2 = cmd.CreateParameter();
                        param2.ParameterName = "@ConfigurationUuid";
                        cmd.Parameters.Add(param2);
                        param2.Value = uuid;

                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result = DateTime.Parse(reader.GetString(0));
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetLastSyncTime");
            }
            return result;
        }

        /// <summary>
        /// Upserts the LastSyncTime entry of the device's configuration. Example: the first call
        /// for a device with configuration C inserts (C, LastSyncTime, text); the next call finds
        /// that row through IsLastSyncTimeKeyExists and updates its value. With no configuration
        /// row, the Guid stays empty and the entry is filed under the empty Guid.
        /// </summary>
        public bool SaveLastSyncTime(DateTime syncTime, string deviceUdid)
        {
            bool retValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT [Uuid] FROM CONFIGURATION WHERE [DeviceUdId]=@DeviceUdId;";
                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;

                    Guid uuid = Guid.Empty;
                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            uuid = reader.GetGuid(0);
                        }
                    }

                    // A failed existence check reads as false and leads to an insert, which can
                    // add a second LastSyncTime row.
                    if (!IsLastSyncTimeKeyExists(uuid))
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = @"INSERT INTO CONFIGURATIONLOOKUP(LookupUuId, [Key], [Value], ConfigurationUuid) VALUES(@LookupUuId, @Key, @Value, @ConfigurationUuid);";

                        var lookupUuid = Guid.NewGuid().ToString();

                        DbParameter param2 = cmd.CreateParameter();
                        DbParameter param3 = cmd.CreateParameter();
                        DbParameter param4 = cmd.CreateParameter();
                        DbParameter param5 = cmd.CreateParameter();
                        param2.ParameterName = "@LookupUuId";
                        param3.ParameterName = "@ConfigurationUuid";
                        param4.ParameterName = "@Key";
                        param5.ParameterName = "@Value";
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);
                        cmd.Parameters.Add(param5);

                        param2.Value = lookupUuid;
                        param3.Value = uuid;
                        param4.Value = "LastSyncTime";
                        // syncTime.ToString() uses the current culture's general date and time
                        // format.
                        param5.Value = syncTime.ToString();

                        cmd.ExecuteNonQuery();
                        retValue = true;
                    }
                    else
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = @"UPDATE CONFIGURATIONLOOKUP SET Value=@Value WHERE ConfigurationUuid=@ConfigurationUuid AND Key=@Key;";

                        DbParameter param2 = cmd.CreateParameter();
                        DbParameter param3 = cmd.CreateParameter();
                        DbParameter param4 = cmd.CreateParameter();
                        param2.ParameterName = "@ConfigurationUuid";
                        param3.ParameterName = "@Key";
                        param4.ParameterName = "@Value";
                        cmd.Parameters.Add(param2);
                        cmd.Parameters.Add(param3);
                        cmd.Parameters.Add(param4);

                        param2.Value = uuid;
                        param3.Value = "LastSyncTime";
                        param4.Value = syncTime.ToString();

                        cmd.ExecuteNonQuery();
                        retValue = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveLasySyncTime");
            }
            return retValue;
        }

        /// <summary>
        /// True if at least one LastSyncTime row exists for the configuration; false when there is
        /// none or the query fails.
        /// </summary>
        private bool IsLastSyncTimeKeyExists(Guid uuid)
        {
            bool retValue = false;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = @"SELECT [Value] FROM CONFIGURATIONLOOKUP WHERE ConfigurationUuid = @ConfigurationUuid AND Key='LastSyncTime';";

                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@ConfigurationUuid";
                    cmd.Parameters.Add(param1);
                    param1.Value = uuid;

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string result = reader.GetString(0);
                            retValue = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "IsLastSyncTimeKeyExists");
            }
            return retValue;
        }

        /// <summary>
        /// Joins the device's configurations to their lookup rows and returns the first
        /// sync_interval value as text; empty when there is none or the query fails.
        /// </summary>
        public string GetSyncInterval(string deviceUdid)
        {
            string result = string.Empty;
            try
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"SELECT CL.[Key], CL.[Value] from CONFIGURATION C INNER JOIN CONFIGURATIONLOOKUP CL ON C.Uuid = CL.ConfigurationUuid " +
                                         "WHERE C.DeviceUdid = @DeviceUdId AND CL.Key='sync_interval'";
                    cmd.Parameters.Clear();
                    DbParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@DeviceUdId";
                    cmd.Parameters.Add(param1);
                    param1.Value = deviceUdid;

                    using (DbDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result = reader.GetString(1);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetSyncInterval");
            }
            return result;
        }
        #endregion

        #endregion
    }
}
