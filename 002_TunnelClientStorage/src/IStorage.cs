using Enrollment.Entity;
using System;
using System.Collections.Generic;
using TunnelClient.Entity;

namespace TunnelClient.Storage
{
    /// <summary>
    /// Defines a generalized interface for storing local 
    /// database configurations
    /// </summary>
    public interface IStorage
    {
        /// <summary>
        /// Should be used before any databases transactions 
        /// like create/read/delete/update
        /// </summary>
        bool InitDbConnection(string passWord);

        /// <summary>
        /// Pairs with InitDbConnection; reads and writes are expected only between the two calls.
        /// </summary>
        bool CloseDbConnection();

        /// <summary>
        /// Should be used after particular database transaction is done
        /// </summary>
        bool Dispose();

        #region Configuration

        /// <summary>
        /// Creates or prepares the database structure once a connection exists.
        /// </summary>
        bool InitDB();
        /// <summary>
        /// Returns the key used to open the password-protected database, already decrypted.
        /// </summary>
        string GetDecryptedDatabaseKey();
        /// <summary>
        /// GetHmac and GetHmacV2 are separate reads; StoreHmac writes the value GetHmacV2 is
        /// expected to return.
        /// </summary>
        string GetHmac();
        /// <summary>
        /// The device id returned here is the key most per-device reads and writes below take.
        /// </summary>
        string GetDeviceUdId();
        string GetServerName();
        /// <summary>
        /// Clears enrollment data; DeleteEnrollmentSettings and DeleteEtagSettings clear their own
        /// areas separately.
        /// </summary>
        bool DeleteEnrollmentData();
        #region SCEP Configuration

        /// <summary>
        /// Stores the SCEP profile used for certificate enrollment; only one profile is read back
        /// by GetScepEntity.
        /// </summary>
        bool StoreScepEntity(ScepProfileEntityExt entity);
        ScepProfileEntityExt GetScepEntity();

        #endregion

        #region Simple Enrollment Configuration
        /// <summary>
        /// Holds the settings returned by simple enrollment, read back as a single entity.
        /// </summary>
        bool SaveSimpleEnrollmentSettings(SimpleEnrollmentEntityResponseExt entity);
        SimpleEnrollmentEntityResponseExt GetSimpleEnrollmentEntity();
        #endregion

        #region JWT Token
        /// <summary>
        /// Tokens are kept per device id, so reads must pass the same id used when saving.
        /// </summary>
        bool SaveJWTToken(string jwtToken, string deviceUdid);
        string GetDeviceJwtToken(string deviceUdid);
        #endregion

        #region Gateway Configuration
        /// <summary>
        /// To store a gateway configuration in the 
        /// tunnel client database
        /// </summary>
        /// <param name="gateway">The gateway configuration instance</param>
        /// <returns>True on success</returns>
        bool SaveGatewayEntity(Gateway gateway, string deviceUdid);
        #endregion

        #region Certificate
        /// <summary>
        /// Fetch Server Certificate from TunnelClient Database 
        /// </summary>
        /// <returns>CertificateEntity</returns>
        List<CertificateEntity> GetServerCertificateEntity(string deviceUdid, string ogUuid);
        #endregion

        /// <summary>
        /// Get Gateway Uuid-Version Tuple from the database
        /// </summary>
        UuidVersion GetGatewayUuidVersion(string OgUuid, string deviceUdid);
        #region Device Traffic Rule

        /// <summary>
        /// To store a Device traffic rule set in the database
        /// </summary>
        /// <param name="dtrSet">Device traffic rule set</param>
        /// <returns>True on success</returns>
        bool SaveDeviceTrafficRuleSet(DeviceTrafficRuleSet dtrSet, string deviceUdid);

        /// <summary>
        /// Get Dtrset Uuid-Version Tuple from the database
        /// </summary>
        UuidVersion GetDtrSetUuidVersion(string OgUuid, string deviceUdid);
        #endregion

        #region Configuration
        /// <summary>
        /// To store a configuration in the database
        /// </summary>
        /// <param name="config">Configuration</param>
        /// <returns>True on success</returns>
        bool SaveConfigurationEntity(Configuration config, string deviceUdid);

        /// <summary>
        /// To get the last sync time for configuration
        /// </summary>
        /// <param name="deviceUdid">Device Udid for which to get the corresponding group uid</param>
        /// <returns>Last sync time</returns>
        DateTime GetLastSyncTime(string deviceUdid);

        /// <summary>
        /// To get the sync interval from configuration
        /// </summary>
        /// <param name="deviceUdid">Device Udid for which to get the corresponding group uid</param>
        /// <returns>Sync interval in minutes</returns>
        string GetSyncInterval(string deviceUdid);

        /// <summary>
        /// To sae the last sync time from configuration
        /// </summary> 
        bool SaveLastSyncTime(DateTime syncTime, string deviceUdid);

        /// <summary>
        /// Get Configuration Uuid-Version Tuple from the database
        /// </summary>
        UuidVersion GetConfigUuidVersion(string ogUuid, string deviceUdid);
        #endregion

        #region Delete

        /// <summary>
        /// Deletes the Configuration from the storage
        /// </summary>
        /// <param name="deviceUdid">Uuid of that device</param>
        /// <returns>True on success</returns>
        bool DeleteConfigurationEntity(string deviceUdid);

        /// <summary>
        /// Deletes the Device traffic rule set from the storage
        /// </summary>
        /// <param name="deviceUdid">Uuid of that device</param>
        /// <returns>True on success</returns>
        bool DeleteDeviceTrafficRuleSet(string deviceUdid);

        /// <summary>
        /// Deletes the Gateway from the storage
        /// </summary>
        /// <param name="deviceUdid">Uuid of that device</param>
        /// <returns>True on success</returns>
        bool DeleteGatewayEntity(string deviceUdid);

        /// <summary>
        /// Deletes the Gateway details from the storage
        /// </summary>
        /// <param name="deviceUdid">Uuid of that device</param>
        /// <returns>True on success</returns>
        bool DeleteGatewayDetailsByDeviceUdid(string deviceUdid);

        #endregion

        #region GetEnrollment Info

        /// <summary>
        /// Gathers enrollment details for display in the client interface.
        /// </summary>
        UIEnrollmentInfo GetEnrollmentInfo();

        #endregion

        #region Client Certificate

        /// <summary>
        /// A client certificate is saved against both the device id and the organization group id.
        /// </summary>
        bool SaveClientCertificate(CertificateEntity cert, string deviceUdid, string ogUuid);

        #endregion

        #region Client Certificate

        /// <summary>
        /// Deletes by device id only, covering every organization group stored for that device.
        /// </summary>
        bool DeleteClientCertificate(string deviceUdid);

        #endregion Delete Certificate

        /// <summary>
        /// Fetch Client Certificates from TunnelClient Database 
        /// </summary>
        /// <returns>CertificateEntity</returns>
        CertificateEntity GetClientCertificateEntity(string deviceUdid, string ogUuId);
        #endregion

        /// <summary>
        /// Records that the database has been brought to the given version.
        /// </summary>
        bool RecordDatabaseUpgrade(string updateVersion);
        bool DeleteEnrollmentSettings();
        bool DeleteEtagSettings();
        string GetHmacV2();
        bool StoreHmac(string hmac);
        /// <summary>
        /// ETags are kept separately for user and device profiles, selected by userProfile, and per
        /// device id.
        /// </summary>
        bool SaveEtag(string etag, string deviceUdid, bool userProfile);
        string GetEtag(string deviceUdid, bool userProfile);
    }
}
