/*
 * Keeps the tunnel client's local state in one password-protected SQLite file and serves it
 * through IStorage: enrollment settings, gateways with their certificate thumbprints, traffic rule
 * sets, configurations with key/value lookups, SCEP details, client certificates, etags and
 * upgrade records. A process-wide instance from Instance owns one SQLiteConnection that every
 * query method uses. The expected order is IsDatabaseExists, then InitDB, which decrypts the
 * database password, opens the connection and creates the tables. The password is 64 random bytes
 * written as Base64 text. SetupDatabaseKey applies it to the file through ChangeDatabasePassword
 * and keeps it in the registry only in DPAPI-protected form. Most data methods build parameterised
 * commands on the shared connection, catch and log their own exceptions, and report failure as
 * false, null, an empty string or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Entity = TunnelClient.Entity;
using VPNCommon.FileSystem;
using VPNCommon;
using Enrollment.Entity;
using System.Linq;

namespace TunnelClient.Storage
{
    /// <summary>
    /// Implements IStorage over the SQLite file. One object holds the open connection and the
    /// cached key bytes, so its members rely on running against that shared state rather than
    /// opening their own connections.
    /// </summary>
    public class DatabaseHelperNew : IStorage
    {
        /// <summary>
        /// Shared by every read, write and delete below. It is null until InitDbConnection runs and
        /// null again after Dispose. ChangeDatabasePassword leaves it closed.
        /// </summary>
        private SQLiteConnection conn = null;
        /// <summary>
        /// Only carries the connection string built in InitDbConnection into the SQLiteConnection
        /// constructor.
        /// </summary>
        private DbConnectionStringBuilder connstring = null;
        /// <summary>
        /// File-system access used only by IsDatabaseExists. It comes in through the constructor,
        /// so a different IFileSystemWrapper can stand in for the real disk.
        /// </summary>
        private IFileSystemWrapper fWrapper = null;
        /// <summary>
        /// Plain key bytes, cached after the first successful Unprotect. Once non-empty,
        /// GetDecryptedDatabaseKey returns them without reading the registry again.
        /// </summary>
        private byte[] decryptedDatabaseKey;
        /// <summary>
        /// Protected key bytes as last read from the registry by GetDecryptedDatabaseKey. They are
        /// also exposed through EncryptedKey.
        /// </summary>
        private byte[] encryptedDatabaseKey;
        /// <summary>
        /// Base install folder. InitDbConnection and IsDatabaseExists both append a TunnelData
        /// subfolder to it, so the two methods have to keep building the same path.
        /// </summary>
        private string filePath = @"C:\Program Files\Renvivan\EvviNo Tunnel\";
        /// <summary>
        /// Database file name inside the TunnelData folder. IsDatabaseExists checks for this name
        /// and InitDbConnection opens it.
        /// </summary>
        private string fileName = "TunnelDb2.sqlite";
        /// <summary>
        /// Logger and Log on the next line are obtained the same way, and the methods below use
        /// either one for the same purpose.
        /// </summary>
        private static readonly Log4Net Logger = Log4Net.GetLogger();
        private static readonly Log4Net Log = Log4Net.GetLogger();

        private const string SERVERURL = "ServerUrl";
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE. DeleteEnrollmentData opens it writable and
        /// removes the four values named by the constants that follow, when they are present.
        /// </summary>
        public const string REGISTRYLOCATION = "SOFTWARE\\EvviNo Tunnel\\Tunnel";
        public const string COSTOMCONFIG = "CustomConfiguration";
        public const string TUNNELCONFIG = "TunnelConfiguration";
        public const string DEVICETRAFFICRULES = "DeviceTrafficRules";
        public const string ENROLLMENTSTATUS = "ENROLLMENTSTATUS";
        /// <summary>
        /// Registry value name passed to Util when reading and writing the DPAPI-protected database
        /// key. SetupDatabaseKey treats a missing value as the signal to create a new key.
        /// </summary>
        public const string DbRegistryKey = "TunnelSecure";

        /// <summary>
        /// Exposes the protected key bytes that GetDecryptedDatabaseKey last read from the
        /// registry. The value stays null until that method finds a stored key, unless a caller
        /// sets it directly.
        /// </summary>
        public byte[] EncryptedKey
        {
            get
            {
                return encryptedDatabaseKey;
            }
            set
            {
                encryptedDatabaseKey = value;
            }
        }

        /// <summary>
        /// Created lazily by Instance and cleared by DeleteInstance. instanceLock guards both the
        /// creation and the reset.
        /// </summary>
        static DatabaseHelperNew instance = null;
        static readonly object instanceLock = new object();


        /// <summary>
        /// Uses double-checked locking. The outer null test skips the lock once an object exists,
        /// and the inner test stops two threads that both passed the outer test from each creating
        /// one. The new object gets a real FileSystemWrapper but no open connection, so callers
        /// still have to run InitDB.
        /// </summary>
        public static DatabaseHelperNew Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (instanceLock)
                    {
                        if (instance == null)
                        {
                            instance = new DatabaseHelperNew(new FileSystemWrapper());
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Closes the connection and drops the shared object, so the next Instance call builds a
        /// fresh one that needs initialising again. The connection is only closed here, not
        /// disposed; Dispose does the disposing.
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
        /// Only stores the wrapper. No file or connection is touched until IsDatabaseExists or
        /// InitDbConnection runs.
        /// </summary>
        public DatabaseHelperNew(IFileSystemWrapper wrapper)
        {
            fWrapper = wrapper;
        }

        /// <summary>
        /// Opens a new SQLiteConnection on filePath plus \TunnelData\ plus fileName, using the
        /// given password. FailIfMissing=false lets Open create an empty file when none exists.
        /// Pooling=true lets the provider reuse closed connections. Foreign Keys=False turns off
        /// checking of the schema's FOREIGN KEY clauses. Any earlier conn is replaced rather than
        /// closed. Returns true only when Open succeeds.
        /// </summary>
        public bool InitDbConnection(string passWord)
        {
            bool retVal = false;
            try
            {
                string fullname = filePath + "\\TunnelData\\" + fileName;
                connstring = new DbConnectionStringBuilder();
                // The password text goes into the connection string as given. With the key from
                // GetDecryptedDatabaseKey, it is the 88-character Base64 string made by
                // GenerateDbPassword.
                connstring.ConnectionString = string.Format("Data Source={0};Pooling=true;FailIfMissing=false;Foreign Keys=False;password={1}", fullname, passWord);
                conn = new SQLiteConnection(connstring.ConnectionString);
                conn.Open();
                retVal = true;
            }
            catch (Exception e)
            {
                // Reached when building or opening the connection throws. A connection left open
                // is closed so the failed attempt does not hold the file, and false is returned.
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                retVal = false;
                Logger.LogException(e, "InitDbConnection");
            }
            return retVal;
        }

        /// <summary>
        /// Returns the database password as ASCII text. A cached non-empty key is returned at once.
        /// Otherwise the protected bytes are read from the DbRegistryKey value and stored in
        /// EncryptedKey, then unprotected only when the current Windows identity is the system
        /// account. A missing registry value, a non-system caller or any exception returns an empty
        /// string and leaves the cache unset, so the next call reads the registry again.
        /// </summary>
        public string GetDecryptedDatabaseKey()
        {
            string retVal = string.Empty;
            try
            {
                if ((decryptedDatabaseKey != null) && (decryptedDatabaseKey.Length > 0))
                {
                    return System.Text.Encoding.ASCII.GetString(decryptedDatabaseKey);
                }
                byte[] encryptedKeyFromRegistry = GetSecureKeyValue(DbRegistryKey);
                if (encryptedKeyFromRegistry != null)
                {
                    EncryptedKey = encryptedKeyFromRegistry;
                    // DataProtectionScope.CurrentUser means Unprotect succeeds only for the
                    // account that ran Protect in SetupDatabaseKey. This branch limits decryption
                    // attempts to the system identity.
                    if (WindowsIdentity.GetCurrent().IsSystem)
                    {
                        Logger.DebugLog("System Process is accessing database key.");
                        // On success the plain bytes are cached. Later calls skip both the
                        // registry read and Unprotect.
                        decryptedDatabaseKey = ProtectedData.Unprotect(encryptedKeyFromRegistry, null, DataProtectionScope.CurrentUser);
                        retVal = System.Text.Encoding.ASCII.GetString(decryptedDatabaseKey);
                    }
                    else
                    {
                        Logger.DebugLog("User Process is accessing database.");
                    }
                    return retVal;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "Failed to Decrypt Database Key.");
                return retVal;
            }
            return retVal;
        }

        /// <summary>
        /// Closes but does not dispose the connection, so InitDbConnection or
        /// ChangeDatabasePassword can open the same object again. Before any connection exists, the
        /// State access throws; the exception is logged and false is returned.
        /// </summary>
        public bool CloseDbConnection()
        {
            bool retVal = false;
            try
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                retVal = true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CloseDbConnection");
            }
            return retVal;
        }

        #region Start New methods related with winfile change
        /// <summary>
        /// Releases the connection and sets conn to null. After this, methods that use conn fail
        /// inside their own try blocks until InitDbConnection assigns a new connection. A second
        /// call does nothing because of the null check.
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
        /// Gives the file its own random password the first time it runs. If the registry has no
        /// DbRegistryKey value, a new 88-character key is generated and applied to the file with
        /// ChangeDatabasePassword. Only when that succeeds is the key DPAPI-protected and written
        /// through Util, so a key reaches the registry only after the file uses it. An existing
        /// registry value leaves everything unchanged. Returns true unless an exception escapes,
        /// including when the password change reports false.
        /// </summary>
        public bool SetupDatabaseKey(string currentDatabaseKey)
        {
            try
            {
                if (this.GetSecureKeyValue(DbRegistryKey) == null)
                {
                    var dbKey = GenerateDbPassword();

                    if (ChangeDatabasePassword(dbKey, currentDatabaseKey))
                    {
                        // dbKey now holds the protected form and the plain bytes are dropped. The
                        // next InitDB obtains them again through GetDecryptedDatabaseKey.
                        dbKey = ProtectedData.Protect(dbKey, null, DataProtectionScope.CurrentUser);
                        Util.UpdateDBRegistryKeyBinaryValue("DBKey", DbRegistryKey, dbKey);
                        Logger.InfoLog("Tunnel DB password changed.");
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
        /// Opens the shared connection if it is closed, which needs InitDbConnection to have
        /// created it with the file's current password. It then re-keys the file with the given
        /// bytes and closes the connection. Later queries need the connection opened again, and a
        /// new connection needs the new password.
        /// </summary>
        public bool ChangeDatabasePassword(byte[] newPassword, string oldPassword)
        {
            try
            {
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                conn.ChangePassword(newPassword);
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
        /// Fills 64 bytes from the cryptographic random generator and returns the ASCII bytes of
        /// their Base64 text. 64 bytes make 21 full three-byte groups plus one spare byte, so the
        /// text is 22 × 4 = 88 characters ending in two '=' padding characters. ASCII is used
        /// because GetDecryptedDatabaseKey turns the bytes back into the same string for the
        /// connection string. On an exception the result is an empty array.
        /// </summary>
        public byte[] GenerateDbPassword()
        {
            try
            {
                var keyBytes = new byte[64];
                using (var rngCsp = new RNGCryptoServiceProvider())
                {
                    rngCsp.GetBytes(keyBytes);
                }
                return System.Text.Encoding.ASCII.GetBytes(System.Convert.ToBase64String(keyBytes));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "GenerateDbPassword");
                return System.Text.Encoding.ASCII.GetBytes(string.Empty);
            }
        }

        /// <summary>
        /// Reads a binary registry value. It returns null when the value is absent, when the read
        /// throws, or when the stored value is not a byte array, because Util returns null for a
        /// value that is not a byte array. SetupDatabaseKey treats null as "no key yet".
        /// </summary>
        public byte[] GetSecureKeyValue(string registryKey)
        {
            byte[] bytes = null;
            try
            {
                bytes = Util.GetDBKeyFromRegistry(registryKey);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, string.Format("Fetching Database value for key {0} failed.", registryKey));
            }
            return bytes;
        }
        #endregion

        #region DB2EFNETCore New methods
        /// <summary>
        /// Ensures the TunnelData directory exists. When the directory has to be created, this
        /// reports false without looking for a file. Otherwise it checks for fileName, the file
        /// opened by InitDbConnection.
        /// </summary>
        public bool IsDatabaseExists()
        {
            bool retVal = false;
            try
            {
                Logger.DebugLog("IsDatabaseExists");
                string dataDbDirPath = (filePath + "\\TunnelData");

                if (!fWrapper.IsDirectoryExists(dataDbDirPath))
                {
                    Logger.DebugLog("Create data directory");
                    // After creating the folder the method still returns false, because a folder
                    // that did not exist cannot yet hold the file. InitDbConnection creates the
                    // file later when it opens with FailIfMissing=false.
                    fWrapper.CreateDirectory(dataDbDirPath);
                }
                else
                {
                    dataDbDirPath = dataDbDirPath + "\\" + fileName;
                    if (fWrapper.IsFileExists(dataDbDirPath))
                    {
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "IsDatabaseExists");
            }
            return retVal;
        }

        /// <summary>
        /// Opens the connection with the decrypted key and then tries to create every table. The
        /// result of InitDbConnection is returned. CreateDBTables catches its own errors, so their
        /// outcome does not change it.
        /// </summary>
        public bool InitDB()
        {
            Logger.InfoLog("DB2  InitDB");
            bool retVal = false;
            try
            {
                Logger.DebugLog("DB exit Initialize connection");
                // GetDecryptedDatabaseKey has to run first because its result is the password
                // placed in the connection string.
                retVal = InitDbConnection(GetDecryptedDatabaseKey());
                // CreateDBTables checks the connection state itself, so when opening failed it
                // issues no statements.
                CreateDBTables();
            }
            catch (Exception e)
            {
                Logger.LogException(e, "InitDB");
                retVal = false;
            }
            return retVal;
        }

        #region private methods
        /// <summary>
        /// Issues twelve CREATE TABLE statements in a fixed order on the open connection. None uses
        /// IF NOT EXISTS, so on a file that already has Lookup the first statement throws, the
        /// catch logs it, and the remaining statements are skipped. The whole set is therefore
        /// created together only on an empty file. A table appended to this list will not be
        /// created in an existing file by this method.
        /// </summary>
        private bool CreateDBTables()
        {
            bool retVal = false;
            try
            {
                if (conn.State == ConnectionState.Open)
                {
                    using (DbCommand command = conn.CreateCommand())
                    {
                        // Lookup holds per-device key/value pairs. SaveEtag and GetEtag use it
                        // with the keys Etag and UserEtag. CleanupDBData leaves it untouched;
                        // DeleteEtagSettings clears it.
                        command.CommandText = "CREATE TABLE[Lookup] ([LookupId] INTEGER PRIMARY KEY AUTOINCREMENT, [DeviceUdid] NVARCHAR NOT NULL, [Key] NVARCHAR NOT NULL, [Value] NVARCHAR NOT NULL);";
                        command.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created Lookup");
                    using (DbCommand command = conn.CreateCommand())
                    {
                        // ServerUrl and GroupId are NOT NULL; EmailId and the remaining columns
                        // may be null. GetSimpleEnrollmentEntity reads the nine data columns back
                        // by position 0 to 8.
                        command.CommandText = "CREATE TABLE[EnrollmentSettings] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [DeviceUdid] NVARCHAR NOT NULL,[ServerUrl] NVARCHAR NOT NULL, [GroupId] NVARCHAR NOT NULL,[EmailId] NVARCHAR,[AWHMACKey] NVARCHAR, [UserId] NVARCHAR,[UserName] NVARCHAR,[StatusCode] NVARCHAR,[AWAuthenticationToken] NVARCHAR);";
                        command.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created EnrollmentSettings");
                    using (DbCommand createTableCommand = conn.CreateCommand())
                    {
                        // GatewayUuId is a key generated locally in SaveGatewayEntity. Uuid and
                        // Version are what GetGatewayUuidVersion returns for a device and OgUuid
                        // pair.
                        createTableCommand.CommandText = "CREATE TABLE Gateway([GatewayUuId] GUID PRIMARY KEY NOT NULL, [Uuid]  GUID NOT NULL , [OgUuid]  GUID NOT NULL,[DeviceUdId] NVARCHAR NOT NULL, [Version] NVARCHAR NOT NULL, [Name] NVARCHAR, [Host] NVARCHAR NOT NULL, Port INTEGER NOT NULL, [UpdateTime] DateTime NOT NULL);";
                        createTableCommand.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created Gateway");
                    using (DbCommand createTableCommand = conn.CreateCommand())
                    {
                        // The foreign key to Gateway is declared but not checked, because the
                        // connection string sets Foreign Keys=False. The delete methods in this
                        // class still remove certificate rows before gateway rows.
                        createTableCommand.CommandText = "CREATE TABLE GatewayCertificates(CertificateId INTEGER PRIMARY KEY AUTOINCREMENT, CertHash NVARCHAR, CertData BLOB , [Active] INTEGER,  [UpdateTime] DateTime NOT NULL, [ValidFrom] DateTime NOT NULL, [ValidUpto] DateTime NOT NULL, [GatewayUuId] GUID NOT NULL, FOREIGN KEY(GatewayUuId) REFERENCES Gateway(GatewayUuId));";
                        createTableCommand.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created GatewayCertificates");
                    using (DbCommand command = conn.CreateCommand())
                    {
                        // One row per saved rule set. GetDtrSetUuidVersion reads Uuid and Version
                        // from it, filtered by DeviceUdId and OgUuid.
                        command.CommandText = "CREATE TABLE DeviceTrafficRuleSet([DeviceTrafficRulesetId] INTEGER PRIMARY KEY AUTOINCREMENT, [DeviceUdId] NVARCHAR NOT NULL, [Uuid]  GUID NOT NULL, [OgUuid]  GUID NOT NULL, [Version] NVARCHAR NOT NULL, [Name] NVARCHAR, [DefaultAction] VARCHAR NOT NULL, [TunnelMode] VARCHAR NOT NULL, [UpdateTime] DateTime NOT NULL);";
                        command.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created DeviceTrafficRuleSet");

                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "CREATE TABLE Authentication([authenticationid] INTEGER PRIMARY KEY AUTOINCREMENT, [oguuid]  GUID NOT NULL, [type] VARCHAR NOT NULL, [key] VARCHAR NOT NULL, [value] NVARCHAR NOT NULL);";
                        command.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created Authentication");
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "CREATE TABLE SCEPDETAILS([SCEPID] INTEGER PRIMARY KEY AUTOINCREMENT, [OgUuid] GUID NOT NULL, [DeviceUdid] NVARCHAR NOT NULL, [Issuer] NVARCHAR NOT NULL, [OneTimeTokenUrl] NVARCHAR NOT NULL,[ScepCertificateUrl] NVARCHAR NOT NULL);";
                        command.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created SCEPDETAILS");
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = "CREATE TABLE META([METAID] INTEGER PRIMARY KEY AUTOINCREMENT, [ConfigName] NVARCHAR NOT NULL, [OgUuid] GUID NOT NULL, [Uuid] GUID NOT NULL, [Version] NVARCHAR NOT NULL, [Name] NVARCHAR NOT NULL);";
                        command.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created META Table");
                    using (DbCommand createTableCommand = conn.CreateCommand())
                    {
                        // Uuid is the primary key, so SaveConfigurationEntity fails for a uuid
                        // that is already stored. CONFIGURATIONLOOKUP rows point to it through
                        // ConfigurationUuid.
                        createTableCommand.CommandText = "CREATE TABLE CONFIGURATION([Uuid]  GUID PRIMARY KEY NOT NULL , [OgUuid]  GUID NOT NULL, [DeviceUdId] NVARCHAR NOT NULL, [Version] NVARCHAR NOT NULL, [Name] NVARCHAR, [UpdateTime] DateTime NOT NULL);";
                        createTableCommand.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created CONFIGURATION Table");
                    using (DbCommand createTableCommand = conn.CreateCommand())
                    {
                        // Key/value rows per configuration, using keys such as JwtToken,
                        // LastSyncTime, sync_interval and the settings written by
                        // SaveConfigurationEntity. LookupUuId is the primary key, so every
                        // inserted row needs a fresh GUID.
                        createTableCommand.CommandText = "CREATE TABLE CONFIGURATIONLOOKUP([LookupUuId] GUID PRIMARY KEY NOT NULL, [Key] NVARCHAR NOT NULL, [Value] NVARCHAR NOT NULL,  [ConfigurationUuid] GUID NOT NULL, FOREIGN KEY(ConfigurationUuid) REFERENCES Configuration(Uuid));";
                        createTableCommand.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created CONFIGURATIONLOOKUP Table");
                    using (DbCommand createTableCommand = conn.CreateCommand())
                    {
                        // There is no primary key, so repeated saves for one device add rows.
                        // GetClientCertificateEntity returns the last row it reads, and
                        // DeleteClientCertificate removes all of the device's rows.
                        createTableCommand.CommandText = "CREATE TABLE ClientCertificates([OgUuid] NOT NULL, [DeviceUdId] GUID NOT NULL, [CertThumbPrint] NVARCHAR NOT NULL, CertData BLOB , [SubjectName] NVARCHAR NOT NULL, [CertificatePassword] NVARCHAR NOT NULL, [UpdateTime] DateTime NOT NULL, [ValidFrom] DateTime NOT NULL, [ValidUpto] DateTime NOT NULL);";
                        createTableCommand.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created ClientCertificates Table");
                    using (DbCommand createTableCommand = conn.CreateCommand())
                    {
                        // Append-only log written by RecordDatabaseUpgrade, one row per recorded
                        // version string.
                        createTableCommand.CommandText = "CREATE TABLE DatabaseUpgradeHistory([DatabaseUpgradeHistoryId] INTEGER PRIMARY KEY AUTOINCREMENT, [CreatedOn] DateTime NOT NULL, [UpdateVersion] NVARCHAR NOT NULL);";
                        createTableCommand.ExecuteNonQuery();
                    }
                    Logger.DebugLog("Successfully Created DatabaseUpgradeHistory Table");
                }
                
            }
            catch (Exception e)
            {
                Logger.LogException(e, "CreateDBTables");
            }
            return retVal;
        }
        /// <summary>
        /// Clears the data tables first and removes registry values only when that succeeds, so a
        /// failed cleanup leaves the registry untouched. Each value is checked with GetValueNames
        /// before DeleteValue, because DeleteValue throws for a name that is not there. If the
        /// registry key itself is missing, the registry step is skipped and the result is still
        /// true.
        /// </summary>
        public bool DeleteEnrollmentData()
        {
            bool retVal = false;
            try
            {
                RegistryKey rk = null;

                retVal = CleanupDBData();
                if (retVal)
                {
                    using (rk = Registry.LocalMachine.OpenSubKey(global::TunnelClient.Storage.DatabaseHelperNew.REGISTRYLOCATION, true))
                    {
                        if (rk != null)
                        {
                            if (rk.GetValueNames().Contains(global::TunnelClient.Storage.DatabaseHelperNew.ENROLLMENTSTATUS))
                            {
                                rk.DeleteValue(global::TunnelClient.Storage.DatabaseHelperNew.ENROLLMENTSTATUS);
                            }
                            if (rk.GetValueNames().Contains(global::TunnelClient.Storage.DatabaseHelperNew.COSTOMCONFIG))
                            {
                                rk.DeleteValue(global::TunnelClient.Storage.DatabaseHelperNew.COSTOMCONFIG);
                            }
                            if (rk.GetValueNames().Contains(global::TunnelClient.Storage.DatabaseHelperNew.DEVICETRAFFICRULES))
                            {
                                rk.DeleteValue(global::TunnelClient.Storage.DatabaseHelperNew.DEVICETRAFFICRULES);
                            }
                            if (rk.GetValueNames().Contains(global::TunnelClient.Storage.DatabaseHelperNew.TUNNELCONFIG))
                            {
                                rk.DeleteValue(global::TunnelClient.Storage.DatabaseHelperNew.TUNNELCONFIG);
                            }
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
        #endregion
        /// <summary>
        /// Reads through GetSimpleEnrollmentEntity, so it takes the first EnrollmentSettings row.
        /// It returns an empty string when there is no row. GetHmacV2 reads the same column
        /// directly but keeps the last row.
        /// </summary>
        public string GetHmac()
        {
            string hmacKey = string.Empty;

            SimpleEnrollmentEntityResponseExt enrollmentEntity = GetSimpleEnrollmentEntity();
            if ((enrollmentEntity != null) && (enrollmentEntity.enrollmentEntity != null))
            {
                hmacKey = enrollmentEntity.enrollmentEntity.AWHMACKey;
            }

            return hmacKey;
        }

        /// <summary>
        /// The loop overwrites serverName for every row, so with several EnrollmentSettings rows
        /// the last one read is returned. No rows or an error give an empty string.
        /// </summary>
        public string GetServerName()
        {
            string serverName = string.Empty;
            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "select ServerUrl from EnrollmentSettings;";
                    selectCommand.Parameters.Clear();
                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            serverName = sqlr.GetString(0);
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
        /// Maps the first EnrollmentSettings row onto an entity by column position, from 0 for
        /// DeviceUdid to 8 for AWAuthenticationToken, then stops. Null means there was no row or
        /// the query failed before the first row was read. The column list in the SELECT and the
        /// GetString indexes must change together.
        /// </summary>
        public SimpleEnrollmentEntityResponseExt GetSimpleEnrollmentEntity()
        {
            SimpleEnrollmentEntityResponseExt entity = null;
            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT [DeviceUdid], [ServerUrl], [GroupId], [EmailId] , [AWHMACKey], [UserId] , [UserName], [StatusCode], [AWAuthenticationToken] FROM ENROLLMENTSETTINGS;";
                    selectCommand.Parameters.Clear();
                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            entity = new SimpleEnrollmentEntityResponseExt();
                            entity.enrollmentEntity = new SimpleEnrollmentEntityResponse();
                            entity.deviceUdid = sqlr.GetString(0);
                            entity.serverUrl = sqlr.GetString(1);
                            entity.groupId = sqlr.GetString(2);
                            entity.emailId = sqlr.GetString(3);
                            entity.enrollmentEntity.AWHMACKey = sqlr.GetString(4);
                            entity.enrollmentEntity.UserId = sqlr.GetString(5);
                            entity.enrollmentEntity.Username = sqlr.GetString(6);
                            entity.enrollmentEntity.StatusCode = sqlr.GetString(7);
                            entity.enrollmentEntity.AWAuthenticationToken = sqlr.GetString(8);
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetSimpleEnrollmentEntity");
            }
            return entity;
        }

        /// <summary>
        /// Always inserts and never updates, so every call adds another EnrollmentSettings row.
        /// Readers differ on which row they use: the first in GetSimpleEnrollmentEntity, the last
        /// in GetServerName, GetDeviceUdId and GetHmacV2. entity and entity.enrollmentEntity must
        /// be non-null; otherwise the exception is logged and false is returned.
        /// </summary>
        public bool SaveSimpleEnrollmentSettings(SimpleEnrollmentEntityResponseExt entity)
        {
            bool retVal = false;
            try
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.CommandText = "INSERT INTO ENROLLMENTSETTINGS(DeviceUdid, ServerUrl, GroupId, EmailId , AWHMACKey, UserId , UserName, StatusCode, AWAuthenticationToken) VALUES(@DeviceUdid, @ServerUrl, @GroupId, @EmailId , @AWHMACKey, @UserId , @UserName, @StatusCode, @AWAuthenticationToken);";
                    DbParameter deviceUidParameter = command.CreateParameter();
                    DbParameter serverUrlParameter = command.CreateParameter();
                    DbParameter groupIdParameter = command.CreateParameter();
                    DbParameter emailIdParameter = command.CreateParameter();
                    DbParameter awhMacKeyParameter = command.CreateParameter();
                    DbParameter userIdParameter = command.CreateParameter();
                    DbParameter userNameParameter = command.CreateParameter();
                    DbParameter statusCodeParameter = command.CreateParameter();
                    DbParameter awAuthenticationTokenParameter = command.CreateParameter();
                    deviceUidParameter.ParameterName = "@DeviceUdid";
                    serverUrlParameter.ParameterName = "@ServerUrl";
                    groupIdParameter.ParameterName = "@GroupId";
                    emailIdParameter.ParameterName = "@EmailId";
                    awhMacKeyParameter.ParameterName = "@AWHMACKey";
                    userIdParameter.ParameterName = "@UserId";
                    userNameParameter.ParameterName = "@UserName";
                    statusCodeParameter.ParameterName = "@StatusCode";
                    awAuthenticationTokenParameter.ParameterName = "@AWAuthenticationToken";

                    command.Parameters.Add(deviceUidParameter);
                    command.Parameters.Add(serverUrlParameter);
                    command.Parameters.Add(groupIdParameter);
                    command.Parameters.Add(emailIdParameter);
                    command.Parameters.Add(awhMacKeyParameter);
                    command.Parameters.Add(userIdParameter);
                    command.Parameters.Add(userNameParameter);
                    command.Parameters.Add(statusCodeParameter);
                    command.Parameters.Add(awAuthenticationTokenParameter);

                    deviceUidParameter.Value = entity.deviceUdid;
                    serverUrlParameter.Value = entity.serverUrl;
                    groupIdParameter.Value = entity.groupId;
                    emailIdParameter.Value = entity.emailId;
                    awhMacKeyParameter.Value = entity.enrollmentEntity.AWHMACKey;
                    userIdParameter.Value = entity.enrollmentEntity.UserId;
                    userNameParameter.Value = entity.enrollmentEntity.Username;
                    statusCodeParameter.Value = entity.enrollmentEntity.StatusCode;
                    awAuthenticationTokenParameter.Value = entity.enrollmentEntity.AWAuthenticationToken;

                    command.ExecuteNonQuery();
                    retVal = true;
                }

            }
            catch (Exception e)
            {
                Log.LogException(e, "DB2 SaveSimpleEnrollmentSettings exception");
            }
            return retVal;
        }

        /// <summary>
        /// The loop keeps the last DeviceUdId read, so with several enrollment rows the latest one
        /// returned by the query wins. An empty table or an error gives an empty string.
        /// </summary>
        public string GetDeviceUdId()
        {
            string deviceUdid = string.Empty;
            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT [DeviceUdId] from EnrollmentSettings;";
                    selectCommand.Parameters.Clear();
                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            deviceUdid = sqlr.GetString(0);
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
        /// Works in two steps. It finds the device's CONFIGURATION Uuid, keeping the last matching
        /// row if there are several, then asks GetJwt for the JwtToken lookup under that Uuid. An
        /// error in the first step gives an empty string; GetJwt handles its own errors.
        /// </summary>
        public string GetDeviceJwtToken(string deviceUdid)
        {
            string jwtToken = string.Empty;
            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT [Uuid] FROM CONFIGURATION WHERE [DeviceUdId]=@DeviceUdId;";
                    DbParameter deviceUdidParameter = selectCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    selectCommand.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    Guid configUuid = Guid.Empty;
                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            configUuid = sqlr.GetGuid(0);
                        }
                    }
                    Log.DebugLog("GetDeviceJwtToken:: ConfigUuid {0} deviceudid {1}", configUuid, deviceUdid);
                    return GetJwt(configUuid);
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetDeviceJwtToken");
            }
            return jwtToken;
        }

        /// <summary>
        /// Returns the first JwtToken value stored for the configuration. It returns an empty
        /// string when no row matches or the query fails. SaveJWTToken uses that empty result to
        /// choose between insert and update.
        /// </summary>
        private string GetJwt(Guid uuid)
        {
            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.Parameters.Clear();
                    selectCommand.CommandText = "SELECT [Value] FROM CONFIGURATIONLOOKUP WHERE ConfigurationUuid=@ConfigurationUuid AND [Key]=@Key;";
                    DbParameter uuidParam = selectCommand.CreateParameter();
                    uuidParam.ParameterName = "@ConfigurationUuid";
                    selectCommand.Parameters.Add(uuidParam);
                    uuidParam.Value = uuid;
                    DbParameter keyParam = selectCommand.CreateParameter();
                    keyParam.ParameterName = "@Key";
                    selectCommand.Parameters.Add(keyParam);
                    keyParam.Value = "JwtToken";
                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            Log.DebugLog("IsJwtTokenEntryExist Found {0}", !string.IsNullOrEmpty(sqlr.GetString(0)));
                            return sqlr.GetString(0);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "IsJwtTokenEntryExist");
            }
            return string.Empty;
        }

        /// <summary>
        /// Upserts the JwtToken lookup row. The device's configuration Uuid is found as in
        /// GetDeviceJwtToken, and GetJwt decides whether a value is already stored. The same
        /// command is then reused either to INSERT a row with a new LookupUuId or to UPDATE the
        /// existing value. Parameters.Clear runs before each reuse so parameters from the previous
        /// statement do not stay attached.
        /// </summary>
        public bool SaveJWTToken(string jwtToken, string deviceUdid)
        {
            bool retVal = false;
            try
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.Parameters.Clear();
                    command.CommandText = "SELECT [Uuid] FROM CONFIGURATION WHERE [DeviceUdId]=@DeviceUdId;";
                    DbParameter deviceUdidParamCheck = command.CreateParameter();
                    deviceUdidParamCheck.ParameterName = "@DeviceUdId";
                    command.Parameters.Add(deviceUdidParamCheck);
                    deviceUdidParamCheck.Value = deviceUdid;
                    Guid configUuid = Guid.Empty;
                    // The using block closes this reader before the same command runs its next
                    // statement. A command cannot execute again while its reader is still open on
                    // the connection.
                    using (DbDataReader sqlr = command.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            configUuid = sqlr.GetGuid(0);
                        }
                    }
                    Log.DebugLog("SaveJWTToken:: ConfigUuid {0}", configUuid);

                    if (string.IsNullOrEmpty(GetJwt(configUuid)))
                    {
                        /*Insert*/
                        command.Parameters.Clear();
                        command.CommandText = "INSERT INTO CONFIGURATIONLOOKUP(LookupUuId, [Key], [Value], ConfigurationUuid) VALUES(@LookupUuId, @Key, @Value, @ConfigurationUuid);";
                        // LookupUuId is the table's primary key, so each insert needs a new GUID,
                        // stored here in its string form.
                        string uuid = Guid.NewGuid().ToString();
                        DbParameter lookupParameter = command.CreateParameter();
                        DbParameter configUuidParamater = command.CreateParameter();
                        DbParameter keyParamater = command.CreateParameter();
                        DbParameter valParamater = command.CreateParameter();
                        lookupParameter.ParameterName = "@LookupUuId";
                        configUuidParamater.ParameterName = "@ConfigurationUuid";
                        keyParamater.ParameterName = "@Key";
                        valParamater.ParameterName = "@Value";
                        command.Parameters.Add(lookupParameter);
                        command.Parameters.Add(configUuidParamater);
                        command.Parameters.Add(keyParamater);
                        command.Parameters.Add(valParamater);
                        lookupParameter.Value = uuid;
                        configUuidParamater.Value = configUuid;
                        keyParamater.Value = "JwtToken";
                        valParamater.Value = jwtToken;
                        command.ExecuteNonQuery();
                        retVal = true;
                        Log.DebugLog("SaveJWTToken:: Created");
                    }
                    else
                    {
                        /*Update*/
                        command.Parameters.Clear();
                        command.CommandText = "UPDATE CONFIGURATIONLOOKUP SET [Value]=@Value WHERE ConfigurationUuid=@ConfigurationUuid AND Key=@Key;";
                        DbParameter configUuidParamater = command.CreateParameter();
                        DbParameter keyParamater = command.CreateParameter();
                        DbParameter valParamater = command.CreateParameter();
                        configUuidParamater.ParameterName = "@ConfigurationUuid";
                        keyParamater.ParameterName = "@Key";
                        valParamater.ParameterName = "@Value";
                        command.Parameters.Add(configUuidParamater);
                        command.Parameters.Add(keyParamater);
                        command.Parameters.Add(valParamater);
                        configUuidParamater.Value = configUuid;
                        keyParamater.Value = "JwtToken";
                        valParamater.Value = jwtToken;
                        command.ExecuteNonQuery();
                        retVal = true;
                        Log.DebugLog("SaveJWTToken:: Updated");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveJWTToken");
            }
            return retVal;
        }

        /// <summary>
        /// Upserts into Lookup under the key Etag, or UserEtag when userProfile is true, for the
        /// device. The first SELECT reads Key only to learn whether a row exists: an empty result
        /// means insert, otherwise the row's Value is updated. Example: SaveEtag("abc", d, true)
        /// followed by GetEtag(d, true) returns "abc", while GetEtag(d, false) still reads the
        /// separate Etag row.
        /// </summary>
        public bool SaveEtag(string etag, string deviceUdid, bool userProfile)
        {
            bool retVal = false;
            try
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.Parameters.Clear();
                    command.CommandText = "SELECT [Key] FROM Lookup WHERE DeviceUdid=@DeviceUdid AND Key=@Key;";
                    DbParameter deviceUidParameterCheck = command.CreateParameter();
                    DbParameter keyParameterCheck = command.CreateParameter();
                    deviceUidParameterCheck.ParameterName = "@DeviceUdid";
                    keyParameterCheck.ParameterName = "@Key";
                    command.Parameters.Add(deviceUidParameterCheck);
                    command.Parameters.Add(keyParameterCheck);
                    deviceUidParameterCheck.Value = deviceUdid;
                    keyParameterCheck.Value = userProfile ? "UserEtag" : "Etag";
                    string key = string.Empty;
                    using (DbDataReader sqlr = command.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            key = sqlr.GetString(0);
                        }
                    }

                    if (string.IsNullOrWhiteSpace(key))
                    {
                        /*Insert*/
                        command.Parameters.Clear();
                        command.CommandText = "INSERT INTO Lookup(DeviceUdid, Key, Value) VALUES(@DeviceUdid, @Key, @Value);";
                        // New parameter objects are created because Clear removed the earlier ones
                        // from the command. Reassigning the same variable names does not reattach
                        // the old objects.
                        deviceUidParameterCheck = command.CreateParameter();
                        keyParameterCheck = command.CreateParameter();
                        DbParameter valParameter = command.CreateParameter();
                        deviceUidParameterCheck.ParameterName = "@DeviceUdid";
                        keyParameterCheck.ParameterName = "@Key";
                        valParameter.ParameterName = "@Value";
                        command.Parameters.Add(deviceUidParameterCheck);
                        command.Parameters.Add(keyParameterCheck);
                        command.Parameters.Add(valParameter);
                        deviceUidParameterCheck.Value = deviceUdid;
                        keyParameterCheck.Value = userProfile ? "UserEtag" : "Etag";
                        valParameter.Value = etag;
                        command.ExecuteNonQuery();
                        retVal = true;
                    }
                    else
                    {
                        /*Update*/
                        command.Parameters.Clear();
                        command.CommandText = "UPDATE Lookup SET Value=@Value WHERE DeviceUdid=@DeviceUdid AND Key=@Key;";
                        deviceUidParameterCheck = command.CreateParameter();
                        keyParameterCheck = command.CreateParameter();
                        DbParameter valParameter = command.CreateParameter();
                        deviceUidParameterCheck.ParameterName = "@DeviceUdid";
                        keyParameterCheck.ParameterName = "@Key";
                        valParameter.ParameterName = "@Value";
                        command.Parameters.Add(deviceUidParameterCheck);
                        command.Parameters.Add(keyParameterCheck);
                        command.Parameters.Add(valParameter);
                        deviceUidParameterCheck.Value = deviceUdid;
                        keyParameterCheck.Value = userProfile ? "UserEtag" : "Etag";
                        valParameter.Value = etag;
                        command.ExecuteNonQuery();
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
        

        #region Scep insert and fetch operations
        /// <summary>
        /// Stores the scep entity locally to DB
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public bool StoreScepEntity(Entity.ScepProfileEntityExt entity)
        {
            var retVal = false;

            try
            {
                using (DbCommand insertCommand = conn.CreateCommand())
                {
                    insertCommand.CommandText = "INSERT INTO SCEPDETAILS(OgUuid, DeviceUdid, Issuer, OneTimeTokenUrl,ScepCertificateUrl) values (@OgUuid, @DeviceUdid, @Issuer, @OneTimeTokenUrl, @ScepCertificateUrl);";
                    DbParameter ogUuidParameter = insertCommand.CreateParameter();

                    DbParameter deviceUdidParameter = insertCommand.CreateParameter();

                    DbParameter issuerParameter = insertCommand.CreateParameter();

                    DbParameter oneTimeTokenUrlParameter = insertCommand.CreateParameter();

                    DbParameter scepCertificateUrlParameter = insertCommand.CreateParameter();

                    ogUuidParameter.ParameterName = "@OgUuid";
                    deviceUdidParameter.ParameterName = "@DeviceUdid";
                    issuerParameter.ParameterName = "@Issuer";
                    oneTimeTokenUrlParameter.ParameterName = "@OneTimeTokenUrl";
                    scepCertificateUrlParameter.ParameterName = "@ScepCertificateUrl";

                    insertCommand.Parameters.Add(ogUuidParameter);
                    insertCommand.Parameters.Add(deviceUdidParameter);
                    insertCommand.Parameters.Add(issuerParameter);
                    insertCommand.Parameters.Add(oneTimeTokenUrlParameter);
                    insertCommand.Parameters.Add(scepCertificateUrlParameter);

                    // OgId and DeviceUdId come from the outer entity, and the issuer and URL
                    // fields come from entity.ScepEntity. ScepEntity therefore has to be non-null;
                    // a null there ends in the catch and a false result.
                    ogUuidParameter.Value = entity.OgId;
                    deviceUdidParameter.Value = entity.DeviceUdId;
                    issuerParameter.Value = entity.ScepEntity.Issuer;
                    oneTimeTokenUrlParameter.Value = entity.ScepEntity.OneTimeTokenUrl;
                    scepCertificateUrlParameter.Value = entity.ScepEntity.ScepCertificateUrl;

                    insertCommand.ExecuteNonQuery();
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "StoreScepEntity");
            }

            return retVal;
        }

        /// <summary>
        /// Fetch the scep entity from DB
        /// </summary>
        /// <returns></returns>
        public Entity.ScepProfileEntityExt GetScepEntity()
        {
            Entity.ScepProfileEntityExt entityExt = null;

            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "select OgUuid, DeviceUdId, Issuer, OneTimeTokenUrl,ScepCertificateUrl from SCEPDETAILS;";
                    selectCommand.Parameters.Clear();
                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        // StoreScepEntity only inserts, so several rows may exist. Only the first
                        // row read is mapped before the break.
                        while (sqlr.Read())
                        {
                            entityExt = new Entity.ScepProfileEntityExt();
                            entityExt.ScepEntity = new Entity.ScepProfileEntity();

                            entityExt.OgId = sqlr.GetString(0);
                            entityExt.DeviceUdId = sqlr.GetString(1);
                            entityExt.ScepEntity.Issuer = sqlr.GetString(2);
                            entityExt.ScepEntity.OneTimeTokenUrl = sqlr.GetString(3);
                            entityExt.ScepEntity.ScepCertificateUrl = sqlr.GetString(4);
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetScepEntity");
            }

            return entityExt;
        }
        #endregion

        #region Gateway methods
        /// <summary>
        /// Inserts one Gateway row keyed by a new GatewayUuId, then one GatewayCertificates row for
        /// each entry in gateway.tls_server_certificates, all through one command cleared between
        /// statements. No transaction wraps them. If a certificate fails to decode after the
        /// gateway row is written, the rows already inserted stay and the method returns false.
        /// </summary>
        public bool SaveGatewayEntity(Entity.Gateway gateway, string deviceUdid)
        {
            bool retVal = false;

            try
            {
                using (DbCommand insertCommand = conn.CreateCommand())
                {
                    insertCommand.CommandText = "INSERT INTO Gateway(GatewayUuId, Uuid, OgUuid, DeviceUdId, Version, Name, Host, Port, UpdateTime) VALUES(@GatewayUuId, @Uuid, @OgUuid, @DeviceUdId, @Version, @Name, @Host, @Port, @UpdateTime);";
                    DbParameter gatewayUuidParameter = insertCommand.CreateParameter();
                    DbParameter uuidParameter = insertCommand.CreateParameter();
                    DbParameter ogUuidParameter = insertCommand.CreateParameter();
                    DbParameter deviceUdidParameter = insertCommand.CreateParameter();
                    DbParameter versionParameter = insertCommand.CreateParameter();
                    DbParameter nameParameter = insertCommand.CreateParameter();
                    DbParameter hostParameter = insertCommand.CreateParameter();
                    DbParameter portParameter = insertCommand.CreateParameter();
                    DbParameter updateTimeParameter = insertCommand.CreateParameter();

                    gatewayUuidParameter.ParameterName = "@GatewayUuId";
                    uuidParameter.ParameterName = "@Uuid";
                    ogUuidParameter.ParameterName = "@OgUuid";
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    versionParameter.ParameterName = "@Version";
                    nameParameter.ParameterName = "@Name";
                    hostParameter.ParameterName = "@Host";
                    portParameter.ParameterName = "@Port";
                    updateTimeParameter.ParameterName = "@UpdateTime";

                    insertCommand.Parameters.Add(gatewayUuidParameter);
                    insertCommand.Parameters.Add(uuidParameter);
                    insertCommand.Parameters.Add(ogUuidParameter);
                    insertCommand.Parameters.Add(deviceUdidParameter);
                    insertCommand.Parameters.Add(versionParameter);
                    insertCommand.Parameters.Add(nameParameter);
                    insertCommand.Parameters.Add(hostParameter);
                    insertCommand.Parameters.Add(portParameter);
                    insertCommand.Parameters.Add(updateTimeParameter);

                    // GatewayUuId is generated here, not taken from the gateway, so saving the
                    // same gateway twice gives two rows. The same value links the certificate rows
                    // below to this gateway.
                    gatewayUuidParameter.Value = Guid.NewGuid();
                    uuidParameter.Value = gateway.uuid;
                    ogUuidParameter.Value = gateway.og_uuid;
                    deviceUdidParameter.Value = deviceUdid;
                    versionParameter.Value = gateway.version;
                    nameParameter.Value = gateway.name;
                    hostParameter.Value = gateway.host;
                    portParameter.Value = gateway.port;
                    updateTimeParameter.Value = DateTime.Now;

                    insertCommand.ExecuteNonQuery();

                    // A null certificate list throws here after the gateway row is already stored.
                    // The catch then logs it and false is returned.
                    foreach (Entity.TlsServerCertificate cert in gateway.tls_server_certificates)
                    {
                        insertCommand.Parameters.Clear();

                        // Each certificate arrives as Base64 text of its bytes. It is decoded and
                        // loaded with an empty password only to read its thumbprint and validity
                        // dates. The certificate bytes themselves are not written to CertData.
                        X509Certificate2 x509 = new X509Certificate2(Convert.FromBase64String(cert.certificate), string.Empty);
                        insertCommand.CommandText = "INSERT INTO GatewayCertificates(GatewayUuId, CertHash, Active, UpdateTime, ValidFrom, ValidUpto) VALUES(@GatewayUuId, @CertHash, @Active, @UpdateTime, @ValidFrom, @ValidUpto);";
                        DbParameter certGatewayUuidParameter = insertCommand.CreateParameter();
                        DbParameter certHashParameter = insertCommand.CreateParameter();
                        DbParameter certActiveParameter = insertCommand.CreateParameter();
                        DbParameter certUpdateTimeParameter = insertCommand.CreateParameter();
                        DbParameter certValidFromParameter = insertCommand.CreateParameter();
                        DbParameter certValidUptoParameter = insertCommand.CreateParameter();

                        certGatewayUuidParameter.ParameterName = "@GatewayUuId";
                        certHashParameter.ParameterName = "@CertHash";
                        certActiveParameter.ParameterName = "@Active";
                        certUpdateTimeParameter.ParameterName = "@UpdateTime";
                        certValidFromParameter.ParameterName = "@ValidFrom";
                        certValidUptoParameter.ParameterName = "@ValidUpto";

                        insertCommand.Parameters.Add(certGatewayUuidParameter);
                        insertCommand.Parameters.Add(certHashParameter);
                        insertCommand.Parameters.Add(certActiveParameter);
                        insertCommand.Parameters.Add(certUpdateTimeParameter);
                        insertCommand.Parameters.Add(certValidFromParameter);
                        insertCommand.Parameters.Add(certValidUptoParameter);

                        // Clear removed gatewayUuidParameter from the command, but the object
                        // still holds its value. Each certificate row therefore gets the
                        // GatewayUuId of the gateway row inserted above.
                        certGatewayUuidParameter.Value = gatewayUuidParameter.Value;
                        certHashParameter.Value = x509.Thumbprint;
                        certActiveParameter.Value = cert.active;
                        certUpdateTimeParameter.Value = DateTime.Now;
                        certValidFromParameter.Value = x509.NotBefore;
                        certValidUptoParameter.Value = x509.NotAfter;

                        insertCommand.ExecuteNonQuery();

                    }
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveGatewayEntity");
            }
            return retVal;
        }

        /// <summary>
        /// Stores the certificate's thumbprint, subject name, password text and validity dates,
        /// together with the device and ogUuid strings; the certificate bytes are not stored.
        /// Earlier rows are not replaced, so DeleteClientCertificate is what removes them for a
        /// device.
        /// </summary>
        public bool SaveClientCertificate(Entity.CertificateEntity cert, string deviceUdid, string ogUuid)
        {
            bool retVal = false;

            try
            {
                /*CertThumbPrint
                  SubjectName
                  CertificatePassword
                  UpdateTime
                  OgUuid 
                  DeviceUdId*/
                using (DbCommand insertCommand = conn.CreateCommand())
                {
                    insertCommand.Parameters.Clear();
                    insertCommand.CommandText = "INSERT INTO ClientCertificates([ogUuid], [DeviceUdId], [CertThumbPrint], [SubjectName],[CertificatePassword]" +
                        ", [UpdateTime], [ValidFrom], [ValidUpto]) " +
                        "VALUES(@OgUuid, @DeviceUdId, @CertThumbPrint, @SubjectName, @CertificatePassword, @UpdateTime,@ValidFrom ,@ValidUpto);";
                    DbParameter ogUuidParameter = insertCommand.CreateParameter();
                    DbParameter deviceUdidParameter = insertCommand.CreateParameter();
                    DbParameter certThumbPrintParameter = insertCommand.CreateParameter();
                    DbParameter subjectNameParameter = insertCommand.CreateParameter();
                    DbParameter certificatePasswordParameter = insertCommand.CreateParameter();
                    DbParameter updateTimeParameter = insertCommand.CreateParameter();
                    DbParameter validFromParameter = insertCommand.CreateParameter();
                    DbParameter validUptoParameter = insertCommand.CreateParameter();

                    ogUuidParameter.ParameterName = "@OgUuid";
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    certThumbPrintParameter.ParameterName = "@CertThumbPrint";
                    subjectNameParameter.ParameterName = "@SubjectName";
                    certificatePasswordParameter.ParameterName = "@CertificatePassword";
                    updateTimeParameter.ParameterName = "@UpdateTime";
                    validFromParameter.ParameterName = "@ValidFrom";
                    validUptoParameter.ParameterName = "@ValidUpto";

                    insertCommand.Parameters.Add(ogUuidParameter);
                    insertCommand.Parameters.Add(deviceUdidParameter);
                    insertCommand.Parameters.Add(certThumbPrintParameter);
                    insertCommand.Parameters.Add(subjectNameParameter);
                    insertCommand.Parameters.Add(certificatePasswordParameter);
                    insertCommand.Parameters.Add(updateTimeParameter);
                    insertCommand.Parameters.Add(validFromParameter);
                    insertCommand.Parameters.Add(validUptoParameter);

                    ogUuidParameter.Value = ogUuid;
                    deviceUdidParameter.Value = deviceUdid;
                    certThumbPrintParameter.Value = cert.CertificateThumbprint;
                    subjectNameParameter.Value = cert.CertificateName;
                    certificatePasswordParameter.Value = cert.CertificatePassword;
                    updateTimeParameter.Value = DateTime.Now;
                    validFromParameter.Value = cert.ValidFrom;
                    validUptoParameter.Value = cert.ValidUpto;

                    insertCommand.ExecuteNonQuery();
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveClientCertificate");
            }
            return retVal;
        }

        /// <summary>
        /// Appends one history row. CreatedOn uses DateTime.UtcNow, while the UpdateTime columns
        /// elsewhere take local DateTime.Now. Comparing the two kinds of timestamp needs the local
        /// offset applied.
        /// </summary>
        public bool RecordDatabaseUpgrade(string updateVersion)
        {
            bool retVal = false;

            try
            {
                using (DbCommand insertCommand = conn.CreateCommand())
                {
                    insertCommand.Parameters.Clear();
                    insertCommand.CommandText = "INSERT INTO DatabaseUpgradeHistory([CreatedOn], [UpdateVersion]) " +
                        "VALUES(@CreatedOn, @UpdateVersion);";
                    DbParameter createdOnParameter = insertCommand.CreateParameter();
                    DbParameter updateVersionParameter = insertCommand.CreateParameter();

                    createdOnParameter.ParameterName = "@CreatedOn";
                    updateVersionParameter.ParameterName = "@UpdateVersion";

                    insertCommand.Parameters.Add(createdOnParameter);
                    insertCommand.Parameters.Add(updateVersionParameter);
                    
                    createdOnParameter.Value = DateTime.UtcNow;
                    updateVersionParameter.Value = updateVersion;

                    insertCommand.ExecuteNonQuery();
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "RecordDatabaseUpgrade");
            }
            return retVal;
        }

        /// <summary>
        /// The loop rebuilds certEntity for every matching row, so the last row read for the device
        /// is returned. Null is returned when nothing matches or the query fails. ValidFrom and
        /// ValidUpto are read with GetDateTime, matching the DateTime values SaveClientCertificate
        /// binds.
        /// </summary>
        public Entity.CertificateEntity GetClientCertificateEntity(string deviceUdid, string ogUuid)
        {
            Entity.CertificateEntity certEntity = null;

            try
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.CommandText = "select [CertThumbPrint], [SubjectName]" +
                        ", [CertificatePassword], [ValidFrom], [ValidUpto] from ClientCertificates where DeviceUdid=@DeviceUdId;";
                    command.Parameters.Clear();
                    DbParameter deviceUdidParameter = command.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    command.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    using (DbDataReader result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            certEntity = new Entity.CertificateEntity();
                            certEntity.CertificateThumbprint = result.GetString(0);
                            certEntity.CertificateName = result.GetString(1);
                            certEntity.CertificatePassword = result.GetString(2);
                            certEntity.ValidFrom = result.GetDateTime(3);
                            certEntity.ValidUpto = result.GetDateTime(4);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetClientCertificateEntity");
            }

            return certEntity;
        }

        /// <summary>
        /// Reads AWHMACKey straight from EnrollmentSettings and keeps the last row read, unlike
        /// GetHmac, which goes through the first row. An empty table or an error gives an empty
        /// string.
        /// </summary>
        public string GetHmacV2()
        {
            string hmac = string.Empty;

            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "select [AWHMACKey] from ENROLLMENTSETTINGS;";
                    selectCommand.Parameters.Clear();
                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            hmac = sqlr.GetString(0);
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
        /// Reads the Value that SaveEtag stored for the device and key: UserEtag when userProfile
        /// is true, otherwise Etag. Nothing stored and a failed query both return an empty string,
        /// so callers cannot tell those cases apart.
        /// </summary>
        public string GetEtag(string deviceUdid, bool userProfile)
        {
            string etag = string.Empty;

            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT [Value] FROM Lookup WHERE DeviceUdid=@DeviceUdid AND Key=@Key;";
                    selectCommand.Parameters.Clear();
                    DbParameter deviceUdidParameter = selectCommand.CreateParameter();
                    DbParameter keyParameter = selectCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdid";
                    keyParameter.ParameterName = "@Key";
                    selectCommand.Parameters.Add(deviceUdidParameter);
                    selectCommand.Parameters.Add(keyParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    keyParameter.Value = userProfile ? "UserEtag" : "Etag";

                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            etag = sqlr.GetString(0);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetEtag");
            }

            return etag;
        }

        /// <summary>
        /// Saves an HMAC without a full enrollment. A blank hmac returns false before anything is
        /// written. So does a device id that is blank both in the registry and in the
        /// configuration's device_id entry; the registry value takes priority. The row is written
        /// through DatabaseHelper.Instance, not this object. Placeholder group and server strings
        /// fill GroupId and ServerUrl, which the EnrollmentSettings schema in this class declares
        /// NOT NULL.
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

                Configuration conf = Configuration.GetInstance();
                string deviceUdid = RegistryHelper.GetDeviceUdidFromRegistry();
                deviceUdid = string.IsNullOrWhiteSpace(deviceUdid) ? conf["device_id"] : deviceUdid;
                if (string.IsNullOrWhiteSpace(deviceUdid))
                {
                    Logger.DebugLog("Tunnel::StoreHmac deviceUdid is empty");
                    return false;
                }

                IStorage databaseHelper = DatabaseHelper.Instance;

                SimpleEnrollmentEntityResponseExt entity = new SimpleEnrollmentEntityResponseExt()
                                {
                                    groupId = "dummyGroupId",
                                    serverUrl = "dummyServerUrl",
                                    enrollmentEntity = new SimpleEnrollmentEntityResponse() { AWHMACKey = hmac },
                                    deviceUdid = deviceUdid
                                };

                bool retval = databaseHelper.SaveSimpleEnrollmentSettings(entity);

                Logger.TraceLog("Tunnel::StoreHmac {0}", retval);
                return retval;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Tunnel::StoreHmac.");
                return false;
            }

        }

        /// <summary>
        /// Removes every ClientCertificates row for the device. A device with no rows still counts
        /// as success.
        /// </summary>
        public bool DeleteClientCertificate(string deviceUdid)
        {
            bool retVal = false;

            try
            {
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE from ClientCertificates WHERE DeviceUdId=@DeviceUdId;";
                    DbParameter deviceUdidParameter = deleteCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    deleteCommand.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    deleteCommand.ExecuteNonQuery();
                    retVal = true;
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteClientCertificate");
            }

            return retVal;
        }

        /// <summary>
        /// Joins the device's Gateway rows to their certificates through GatewayUuId and returns
        /// the thumbprint and validity of each. The list may hold entries from several saved
        /// gateways. It is empty, never null, when nothing matches or the query fails.
        /// </summary>
        public List<Entity.CertificateEntity> GetServerCertificateEntity(string deviceUdid, string ogUuid)
        {
            List<Entity.CertificateEntity> serverCerts = new List<Entity.CertificateEntity>();

            try
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.CommandText = "SELECT GC.[CertHash], GC.[ValidFrom], GC.[ValidUpto] from Gateway G INNER JOIN GatewayCertificates GC ON G.GatewayUuId = GC.GatewayUuId WHERE G.DeviceUdid = @DeviceUdId;";
                    command.Parameters.Clear();
                    DbParameter deviceUdidParameter = command.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    command.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    using (DbDataReader result = command.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            Entity.CertificateEntity certEntity = new Entity.CertificateEntity();
                            certEntity.CertificateThumbprint = result.GetString(0);
                            certEntity.ValidFrom = result.GetDateTime(1);
                            certEntity.ValidUpto = result.GetDateTime(2);
                            serverCerts.Add(certEntity);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetServerCertificateEntity");
            }
            return serverCerts;
        }

        /// <summary>
        /// Deletes certificate rows first, selecting them through the device's gateways. Once the
        /// Gateway rows are gone, the subquery could no longer find their GatewayUuId values.
        /// Returns true only when both statements ran. If the second one fails, the certificates
        /// are already gone.
        /// </summary>
        public bool DeleteGatewayDetailsByDeviceUdid(string deviceUdid)
        {
            bool retValCert = false, retValGateway = false;
            try
            {
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE from GatewayCertificates WHERE GatewayUuId IN (SELECT GatewayUuId FROM Gateway WHERE DeviceUdid = @DeviceUdId);";
                    deleteCommand.Parameters.Clear();
                    DbParameter deviceUdidParameter = deleteCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    deleteCommand.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    deleteCommand.ExecuteNonQuery();
                    retValCert = true;
                }
                using (DbCommand deleteGatewayCommand = conn.CreateCommand())
                {
                    deleteGatewayCommand.CommandText = "DELETE from Gateway WHERE DeviceUdid = @DeviceUdId;";
                    deleteGatewayCommand.Parameters.Clear();
                    DbParameter deviceUdidParameter = deleteGatewayCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    deleteGatewayCommand.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    deleteGatewayCommand.ExecuteNonQuery();
                    retValGateway = true;
                }
                Log.DebugLog("DeleteGatewayEntity::Cleared GatewayCertificates and Gateway for [{0}]", deviceUdid);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteGatewayEntity");
            }

            return retValCert && retValGateway;
        }

        /// <summary>
        /// Inserts a new rule-set row on every call; the AUTOINCREMENT key allows several rows per
        /// device. GetDtrSetUuidVersion returns the first matching row, and
        /// DeleteDeviceTrafficRuleSet clears them for a device.
        /// </summary>
        public bool SaveDeviceTrafficRuleSet(Entity.DeviceTrafficRuleSet dtrSet, string deviceUdid)
        {
            bool retVal = false;

            try
            {
                using (DbCommand insertCommand = conn.CreateCommand())
                {
                    insertCommand.CommandText = "INSERT INTO DeviceTrafficRuleSet([DeviceUdId], [Uuid], [OgUuid], [Version], [Name], [DefaultAction], [TunnelMode], [UpdateTime]) VALUES(@DeviceUdId, @UuId, @OgUuid , @Version, @Name, @DefaultAction, @TunnelMode, @UpdateTime);";
                    DbParameter deviceUdIdParameter = insertCommand.CreateParameter();
                    DbParameter uuidParameter = insertCommand.CreateParameter();
                    DbParameter ogUuidParameter = insertCommand.CreateParameter();
                    DbParameter versionParameter = insertCommand.CreateParameter();
                    DbParameter nameParameter = insertCommand.CreateParameter();
                    DbParameter defaultActionParameter = insertCommand.CreateParameter();
                    DbParameter tunnelModeParameter = insertCommand.CreateParameter();
                    DbParameter updateTimeParameter = insertCommand.CreateParameter();

                    deviceUdIdParameter.ParameterName = "@DeviceUdId";
                    uuidParameter.ParameterName = "@UuId";
                    ogUuidParameter.ParameterName = "@OgUuid";
                    versionParameter.ParameterName = "@Version";
                    nameParameter.ParameterName = "@Name";
                    defaultActionParameter.ParameterName = "@DefaultAction";
                    tunnelModeParameter.ParameterName = "@TunnelMode";
                    updateTimeParameter.ParameterName = "@UpdateTime";

                    insertCommand.Parameters.Add(deviceUdIdParameter);
                    insertCommand.Parameters.Add(uuidParameter);
                    insertCommand.Parameters.Add(ogUuidParameter);
                    insertCommand.Parameters.Add(versionParameter);
                    insertCommand.Parameters.Add(nameParameter);
                    insertCommand.Parameters.Add(defaultActionParameter);
                    insertCommand.Parameters.Add(tunnelModeParameter);
                    insertCommand.Parameters.Add(updateTimeParameter);

                    uuidParameter.Value = dtrSet.uuid;
                    ogUuidParameter.Value = dtrSet.og_uuid;
                    deviceUdIdParameter.Value = deviceUdid;
                    versionParameter.Value = dtrSet.version;
                    nameParameter.Value = dtrSet.name;
                    defaultActionParameter.Value = dtrSet.default_action;
                    tunnelModeParameter.Value = dtrSet.tunnel_mode;
                    updateTimeParameter.Value = DateTime.Now;

                    insertCommand.ExecuteNonQuery();
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveDeviceTrafficRuleSet");
            }
            return retVal;
        }

        /// <summary>
        /// Writes one CONFIGURATION row and then its settings as CONFIGURATIONLOOKUP rows through
        /// one reused INSERT. Four rows are always written: EnhancedDomainResolution,
        /// IsUserProfileEnabled, ApplicationIntegrityCheckEnabled and sync_interval.
        /// TrustedNetworkDetection, custom_configuration_xml and domains are written only when
        /// non-null, so a call adds four to seven lookup rows. A Uuid already in CONFIGURATION
        /// makes the first INSERT fail, and nothing is written.
        /// </summary>
        public bool SaveConfigurationEntity(Entity.Configuration config, string deviceUdid)
        {
            bool retVal = false;

            try
            {

                using (DbCommand insertCommand = conn.CreateCommand())
                {
                    // Entity for configuration
                    insertCommand.CommandText = "INSERT INTO CONFIGURATION([Uuid] , [OgUuid], [DeviceUdId] , [Version] , [Name], [UpdateTime]) VALUES(@Uuid, @OgUuid, @DeviceUdId, @Version, @Name, @UpdateTime);";
                    DbParameter uuidParameter = insertCommand.CreateParameter();
                    DbParameter ogUuidParameter = insertCommand.CreateParameter();
                    DbParameter deviceUdIdParameter = insertCommand.CreateParameter();
                    DbParameter versionParameter = insertCommand.CreateParameter();
                    DbParameter nameParameter = insertCommand.CreateParameter();
                    DbParameter updateTimeParameter = insertCommand.CreateParameter();

                    uuidParameter.ParameterName = "@Uuid";
                    ogUuidParameter.ParameterName = "@OgUuid";
                    deviceUdIdParameter.ParameterName = "@DeviceUdId";
                    versionParameter.ParameterName = "@Version";
                    nameParameter.ParameterName = "@Name";
                    updateTimeParameter.ParameterName = "@UpdateTime";

                    insertCommand.Parameters.Add(uuidParameter);
                    insertCommand.Parameters.Add(ogUuidParameter);
                    insertCommand.Parameters.Add(deviceUdIdParameter);
                    insertCommand.Parameters.Add(versionParameter);
                    insertCommand.Parameters.Add(nameParameter);
                    insertCommand.Parameters.Add(updateTimeParameter);

                    uuidParameter.Value = config.uuid;
                    ogUuidParameter.Value = config.og_uuid;
                    deviceUdIdParameter.Value = deviceUdid;
                    versionParameter.Value = config.version;
                    nameParameter.Value = config.name;
                    updateTimeParameter.Value = DateTime.Now;

                    insertCommand.ExecuteNonQuery();

                    insertCommand.Parameters.Clear();
                    insertCommand.CommandText = "INSERT INTO CONFIGURATIONLOOKUP(LookupUuId, [Key], [Value], ConfigurationUuid) VALUES(@LookupUuId, @Key, @Value, @ConfigurationUuid);";
                    DbParameter lookupParameter = insertCommand.CreateParameter();
                    DbParameter configUuidParamater = insertCommand.CreateParameter();
                    DbParameter keyParamater = insertCommand.CreateParameter();
                    DbParameter valParamater = insertCommand.CreateParameter();
                    lookupParameter.ParameterName = "@LookupUuId";
                    configUuidParamater.ParameterName = "@ConfigurationUuid";
                    keyParamater.ParameterName = "@Key";
                    valParamater.ParameterName = "@Value";
                    insertCommand.Parameters.Add(lookupParameter);
                    insertCommand.Parameters.Add(configUuidParamater);
                    insertCommand.Parameters.Add(keyParamater);
                    insertCommand.Parameters.Add(valParamater);
                    lookupParameter.Value = Guid.NewGuid().ToString();
                    // Links every following lookup row to the configuration row just inserted. It
                    // copies the value from the earlier parameter, which still holds it after
                    // Clear.
                    configUuidParamater.Value = uuidParameter.Value;

                    // Null optional settings get no row at all rather than an empty value, so
                    // readers must treat a missing key as not set.
                    if (config.trusted_network_detection != null)
                    {
                        keyParamater.Value = "TrustedNetworkDetection";
                        valParamater.Value = config.trusted_network_detection.ToString();
                        insertCommand.ExecuteNonQuery();
                    }

                    // A fresh LookupUuId before each ExecuteNonQuery keeps the primary key unique.
                    // The key and value parameters are simply overwritten between executions.
                    lookupParameter.Value = Guid.NewGuid().ToString();
                    keyParamater.Value = "EnhancedDomainResolution";
                    valParamater.Value = config.enhanced_domain_resolution.ToString();
                    insertCommand.ExecuteNonQuery();

                    lookupParameter.Value = Guid.NewGuid().ToString();
                    keyParamater.Value = "IsUserProfileEnabled";
                    valParamater.Value = config.user_profile.ToString();
                    insertCommand.ExecuteNonQuery();

                    lookupParameter.Value = Guid.NewGuid().ToString();
                    keyParamater.Value = "ApplicationIntegrityCheckEnabled";
                    valParamater.Value = config.application_integrity_check_enabled.ToString();
                    insertCommand.ExecuteNonQuery();

                    if (config.custom_configuration_xml != null)
                    {
                        lookupParameter.Value = Guid.NewGuid().ToString();
                        keyParamater.Value = "custom_configuration_xml";
                        valParamater.Value = config.custom_configuration_xml;
                        insertCommand.ExecuteNonQuery();
                    }

                    lookupParameter.Value = Guid.NewGuid().ToString();
                    keyParamater.Value = "sync_interval";
                    // sync_interval is stored as text, and GetSyncInterval returns that string
                    // without parsing it.
                    valParamater.Value = config.sync_interval.ToString();
                    insertCommand.ExecuteNonQuery();

                    if (config.domains != null)
                    {
                        lookupParameter.Value = Guid.NewGuid().ToString();
                        keyParamater.Value = "domains";
                        valParamater.Value = config.domains;
                        insertCommand.ExecuteNonQuery();
                    }

                    // No transaction wraps these inserts. A failure part way leaves the rows
                    // already written and returns false.
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveGatewayEntity");
            }
            return retVal;
        }

        /// <summary>
        /// Empties eleven tables with unfiltered DELETE statements. The order removes certificate
        /// rows before Gateway and lookup rows before CONFIGURATION. Lookup, which holds the etags,
        /// is not cleared here. A failure stops at that table, leaves later tables untouched and
        /// returns false, which makes DeleteEnrollmentData skip the registry step.
        /// </summary>
        private bool CleanupDBData()
        {
            bool retVal = false;
            try
            {
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM EnrollmentSettings;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted EnrollmentSettings data");

                /*CertData is blob*/
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM GatewayCertificates;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted GatewayCertificates data");
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM Gateway;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted Gateway data");
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM DeviceTrafficRuleSet;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted DeviceTrafficRuleSet data");
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM Authentication;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted Authentication");
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM SCEPDETAILS;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted SCEPDETAILS");
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM META;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted META");
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM CONFIGURATIONLOOKUP;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted CONFIGURATIONLOOKUP");
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM CONFIGURATION;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted CONFIGURATION");

                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM ClientCertificates;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted ClientCertificates data");

                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE FROM DatabaseUpgradeHistory;";
                    deleteCommand.ExecuteNonQuery();
                }
                Log.DebugLog("Successfully deleted DatabaseUpgradeHistory data");

                retVal = true;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "CleanupDBData");
            }

            return retVal;
        }

        /// <summary>
        /// Returns Uuid and Version of the first rule set stored for the device and ogUuid pair,
        /// both read as strings. Null is returned when no row matches or on error.
        /// </summary>
        public UuidVersion GetDtrSetUuidVersion(string ogUuid, string deviceUdid)
        {
            UuidVersion uuversion = null;

            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT [Uuid], [Version] FROM DeviceTrafficRuleSet WHERE [DeviceUdid] = @DeviceUdid AND [OgUuid] = @OgUuid;";
                    selectCommand.Parameters.Clear();
                    DbParameter deviceUdidParameter = selectCommand.CreateParameter();
                    DbParameter ogUuidParameter = selectCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdid";
                    ogUuidParameter.ParameterName = "@OgUuid";
                    selectCommand.Parameters.Add(deviceUdidParameter);
                    selectCommand.Parameters.Add(ogUuidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    ogUuidParameter.Value = ogUuid;

                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            uuversion = new UuidVersion();
                            uuversion.Uuid = sqlr.GetString(0);
                            uuversion.Version = sqlr.GetString(1);
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                uuversion = null;
                Log.LogException(ex, "GetDtrSetUuidVersion");
            }

            return uuversion;
        }

        /// <summary>
        /// Same lookup as GetDtrSetUuidVersion, but on Gateway. Because SaveGatewayEntity only
        /// inserts, the first matching row read is the one returned.
        /// </summary>
        public UuidVersion GetGatewayUuidVersion(string ogUuid, string deviceUdid)
        {
            UuidVersion uuversion = null;

            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT [Uuid],[Version] FROM Gateway WHERE [DeviceUdid] = @DeviceUdid AND [OgUuid] = @OgUuid;";
                    selectCommand.Parameters.Clear();
                    DbParameter deviceUdidParameter = selectCommand.CreateParameter();
                    DbParameter ogUuidParameter = selectCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdid";
                    ogUuidParameter.ParameterName = "@OgUuid";
                    selectCommand.Parameters.Add(deviceUdidParameter);
                    selectCommand.Parameters.Add(ogUuidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    ogUuidParameter.Value = ogUuid;

                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            uuversion = new UuidVersion();
                            uuversion.Uuid = sqlr.GetString(0);
                            uuversion.Version = sqlr.GetString(1);
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                uuversion = null;
                Log.LogException(ex, "GetGatewayUuidVersion");
            }

            return uuversion;
        }

        /// <summary>
        /// Same lookup on CONFIGURATION, whose Uuid is its primary key. Null is returned when the
        /// device and ogUuid pair has no configuration or the query fails.
        /// </summary>
        public UuidVersion GetConfigUuidVersion(string ogUuid, string deviceUdid)
        {
            UuidVersion uuversion = null;

            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT [Uuid],[Version] FROM CONFIGURATION WHERE [DeviceUdid] = @DeviceUdid AND [OgUuid] = @OgUuid;";
                    selectCommand.Parameters.Clear();
                    DbParameter deviceUdidParameter = selectCommand.CreateParameter();
                    DbParameter ogUuidParameter = selectCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdid";
                    ogUuidParameter.ParameterName = "@OgUuid";
                    selectCommand.Parameters.Add(deviceUdidParameter);
                    selectCommand.Parameters.Add(ogUuidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    ogUuidParameter.Value = ogUuid;

                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            uuversion = new UuidVersion();
                            uuversion.Uuid = sqlr.GetString(0);
                            uuversion.Version = sqlr.GetString(1);
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                uuversion = null;
                Log.LogException(ex, "GetConfigUuidVersion");
            }

            return uuversion;
        }


        /// <summary>
        /// Runs two statements on one command by changing CommandText between executions:
        /// certificate rows first, then gateway rows, matching the order used elsewhere.
        /// </summary>
        public bool DeleteGatewayEntity(string deviceUdid)
        {
            bool retVal = false;

            try
            {
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE from GatewayCertificates;";
                    deleteCommand.ExecuteNonQuery();
                    deleteCommand.CommandText = "DELETE from Gateway;";
                    deleteCommand.ExecuteNonQuery();
                    retVal = true;
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteGatewayEntity");
            }

            return retVal;
        }

        /// <summary>
        /// Removes every EnrollmentSettings row. Afterwards GetSimpleEnrollmentEntity returns null,
        /// and GetServerName, GetDeviceUdId and GetHmacV2 return empty strings.
        /// </summary>
        public bool DeleteEnrollmentSettings()
        {
            bool retVal = false;

            try
            {
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE from EnrollmentSettings;";
                    deleteCommand.ExecuteNonQuery();
                    retVal = true;
                    Log.DebugLog("Deleted EnrollmentSettings data");
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteEnrollmentSettings");
            }

            return retVal;
        }

        /// <summary>
        /// Clears the whole Lookup table, removing both Etag and UserEtag values. CleanupDBData
        /// does not touch this table.
        /// </summary>
        public bool DeleteEtagSettings()
        {
            bool retVal = false;
            try
            {
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE from Lookup;";
                    deleteCommand.ExecuteNonQuery();
                    retVal = true;
                    Log.DebugLog("Deleted Lookup data");
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteEtagSettings");
            }

            return retVal;
        }

        /// <summary>
        /// Removes the device's rule-set rows, so the next GetDtrSetUuidVersion for it returns null
        /// until SaveDeviceTrafficRuleSet runs again.
        /// </summary>
        public bool DeleteDeviceTrafficRuleSet(string deviceUdid)
        {
            bool retVal = false;

            try
            {
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE from DeviceTrafficRuleSet Where DeviceUdid=@DeviceUdid;";
                    DbParameter deviceUdidParameter = deleteCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdid";
                    deleteCommand.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    deleteCommand.ExecuteNonQuery();
                    retVal = true;
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteDeviceTrafficRuleSet");
            }
            return retVal;
        }

        /// <summary>
        /// Deletes CONFIGURATIONLOOKUP rows before CONFIGURATION rows, so no lookup is left
        /// pointing to a removed configuration. Afterwards GetLastSyncTime returns
        /// DateTime.MinValue for the device, and GetDeviceJwtToken and GetSyncInterval return empty
        /// strings.
        /// </summary>
        public bool DeleteConfigurationEntity(string deviceUdid)
        {
            bool retVal = false;

            try
            {
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE from CONFIGURATIONLOOKUP;";
                    deleteCommand.ExecuteNonQuery();
                    retVal = true;
                }
                using (DbCommand deleteCommand = conn.CreateCommand())
                {
                    deleteCommand.CommandText = "DELETE from CONFIGURATION WHERE DeviceUdId=@DeviceUdId;";
                    DbParameter deviceUdidParameter = deleteCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    deleteCommand.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    deleteCommand.ExecuteNonQuery();
                    retVal = true;
                }
                Log.DebugLog("DeleteConfigurationEntity done.");

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "DeleteConfigurationEntity");
            }

            return retVal;

        }

        /// <summary>
        /// Combines the first enrollment row with the device's last sync time. With no enrollment
        /// row, response is null, the first property access throws, and the catch returns null. The
        /// same happens when enrollmentEntity is null.
        /// </summary>
        public UIEnrollmentInfo GetEnrollmentInfo()
        {
            UIEnrollmentInfo uIEnrollmentInfo = null;
            SimpleEnrollmentEntityResponseExt response = null;
            try
            {
                response = GetSimpleEnrollmentEntity();
                uIEnrollmentInfo = new UIEnrollmentInfo();
                uIEnrollmentInfo.ServerUrl = response.serverUrl;
                uIEnrollmentInfo.GroupId = response.groupId;
                uIEnrollmentInfo.UserName = response.enrollmentEntity.Username;
                uIEnrollmentInfo.LastUpdate = GetLastSyncTime(response.deviceUdid);
            }
            catch (Exception ex)
            {
                uIEnrollmentInfo = null;
                Log.LogException(ex, "GetEnrollmentInfo");
            }
            return uIEnrollmentInfo;
        }

        /// <summary>
        /// Finds the device's configuration Uuid and, if there is one, parses its LastSyncTime
        /// lookup with DateTime.Parse. DateTime.MinValue is returned when there is no
        /// configuration, no LastSyncTime row, or text that cannot be parsed.
        /// </summary>
        public DateTime GetLastSyncTime(string deviceUdid)
        {
            DateTime syncTime = DateTime.MinValue;
            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT [Uuid] FROM CONFIGURATION WHERE [DeviceUdId]=@DeviceUdId;";
                    DbParameter deviceUdidParameter = selectCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    selectCommand.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    Guid configUuid = Guid.Empty;
                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            configUuid = sqlr.GetGuid(0);
                        }
                    }
                    if (configUuid != Guid.Empty)
                    {
                        selectCommand.Parameters.Clear();
                        selectCommand.CommandText = "SELECT Value FROM CONFIGURATIONLOOKUP WHERE ConfigurationUuid =@ConfigurationUuid and Key='LastSyncTime';";
                        DbParameter uuidParam = selectCommand.CreateParameter();
                        uuidParam.ParameterName = "@ConfigurationUuid";
                        selectCommand.Parameters.Add(uuidParam);
                        uuidParam.Value = configUuid;
                        using (DbDataReader sqlr = selectCommand.ExecuteReader())
                        {
                            while (sqlr.Read())
                            {
                                // Parse uses the current culture, so it has to match the culture
                                // in which SaveLastSyncTime's ToString wrote the value. Text
                                // written under another culture can fail to parse or be read as a
                                // different date.
                                syncTime = DateTime.Parse(sqlr.GetString(0));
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
            return syncTime;
        }

        /// <summary>
        /// Upserts the LastSyncTime lookup for the device's configuration, with
        /// IsLastSyncTimeKeyExists choosing insert or update. The value is syncTime.ToString() in
        /// the current culture's general pattern, which in common cultures has no fraction of a
        /// second. For example, 10:15:30.750 is stored and read back as 10:15:30.
        /// </summary>
        public bool SaveLastSyncTime(DateTime syncTime, string deviceUdid)
        {
            bool retVal = false;
            try
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.CommandText = "SELECT [Uuid] FROM CONFIGURATION WHERE [DeviceUdId]=@DeviceUdId;";
                    DbParameter deviceUdidParamCheck = command.CreateParameter();
                    deviceUdidParamCheck.ParameterName = "@DeviceUdId";
                    command.Parameters.Add(deviceUdidParamCheck);
                    deviceUdidParamCheck.Value = deviceUdid;
                    Guid configUuid = Guid.Empty;
                    using (DbDataReader sqlr = command.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            configUuid = sqlr.GetGuid(0);
                        }
                    }
                    if (!IsLastSyncTimeKeyExists(configUuid))
                    {
                        /*Insert*/
                        command.Parameters.Clear();
                        command.CommandText = "INSERT INTO CONFIGURATIONLOOKUP(LookupUuId, [Key], [Value], ConfigurationUuid) VALUES(@LookupUuId, @Key, @Value, @ConfigurationUuid);";
                        string uuid = Guid.NewGuid().ToString();
                        DbParameter lookupParameter = command.CreateParameter();
                        DbParameter configUuidParamater = command.CreateParameter();
                        DbParameter keyParamater = command.CreateParameter();
                        DbParameter valParamater = command.CreateParameter();
                        lookupParameter.ParameterName = "@LookupUuId";
                        configUuidParamater.ParameterName = "@ConfigurationUuid";
                        keyParamater.ParameterName = "@Key";
                        valParamater.ParameterName = "@Value";
                        command.Parameters.Add(lookupParameter);
                        command.Parameters.Add(configUuidParamater);
                        command.Parameters.Add(keyParamater);
                        command.Parameters.Add(valParamater);
                        lookupParameter.Value = uuid;
                        configUuidParamater.Value = configUuid;
                        keyParamater.Value = "LastSyncTime";
                        valParamater.Value = syncTime.ToString();
                        command.ExecuteNonQuery();
                        retVal = true;
                    }
                    else
                    {
                        /*Update*/
                        command.Parameters.Clear();
                        command.CommandText = "UPDATE CONFIGURATIONLOOKUP SET [Value]=@Value WHERE ConfigurationUuid=@ConfigurationUuid AND Key=@Key;";
                        DbParameter configUuidParamater = command.CreateParameter();
                        DbParameter keyParamater = command.CreateParameter();
                        DbParameter valParamater = command.CreateParameter();
                        configUuidParamater.ParameterName = "@ConfigurationUuid";
                        keyParamater.ParameterName = "@Key";
                        valParamater.ParameterName = "@Value";
                        command.Parameters.Add(configUuidParamater);
                        command.Parameters.Add(keyParamater);
                        command.Parameters.Add(valParamater);
                        configUuidParamater.Value = configUuid;
                        keyParamater.Value = "LastSyncTime";
                        valParamater.Value = syncTime.ToString();
                        command.ExecuteNonQuery();
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "SaveLasySyncTime");
            }
            return retVal;

        }

        /// <summary>
        /// Returns true as soon as one LastSyncTime row exists for the configuration. An error
        /// reads as false, which makes SaveLastSyncTime take the insert branch.
        /// </summary>
        private bool IsLastSyncTimeKeyExists(Guid uuid)
        {
            bool retVal = false;

            try
            {
                using (DbCommand command = conn.CreateCommand())
                {
                    command.Parameters.Clear();
                    command.CommandText = "SELECT Value FROM CONFIGURATIONLOOKUP WHERE ConfigurationUuid = @ConfigurationUuid AND Key='LastSyncTime';";
                    DbParameter configUuidParamater = command.CreateParameter();
                    configUuidParamater.ParameterName = "@ConfigurationUuid";
                    command.Parameters.Add(configUuidParamater);
                    configUuidParamater.Value = uuid;
                    using (DbDataReader sqlr = command.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            string val = sqlr.GetString(0);
                            retVal = true;
                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, "IsLastSyncTimeKeyExists");
            }
            return retVal;
        }

        /// <summary>
        /// Reads the sync_interval value through a join from the device's CONFIGURATION rows to
        /// their lookups. It returns the first value found as text, or an empty string when there
        /// is none or the query fails. Column 1 is read because column 0 is the Key.
        /// </summary>
        public string GetSyncInterval(string deviceUdid)
        {
            string syncInterval = string.Empty;

            try
            {
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT CL.[Key], CL.[Value] from CONFIGURATION C INNER JOIN CONFIGURATIONLOOKUP CL ON C.Uuid = CL.ConfigurationUuid WHERE C.DeviceUdid = @DeviceUdId AND CL.Key='sync_interval'";
                    selectCommand.Parameters.Clear();
                    DbParameter deviceUdidParameter = selectCommand.CreateParameter();
                    deviceUdidParameter.ParameterName = "@DeviceUdId";
                    selectCommand.Parameters.Add(deviceUdidParameter);
                    deviceUdidParameter.Value = deviceUdid;
                    using (DbDataReader sqlr = selectCommand.ExecuteReader())
                    {
                        while (sqlr.Read())
                        {
                            syncInterval = sqlr.GetString(1);
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, "GetSyncInterval");
            }

            return syncInterval;
        }
        #endregion
        #endregion
    }
}
