namespace TunnelClient.Storage.DBHelper
{
    /// <summary>
    /// Defines a generalized interface for storing local 
    /// database configurations
    /// </summary>
    public interface ILiteStorage
    {
        #region Configuration
        /// <summary>
        /// Opens the password-protected LiteDB store; call before any other member.
        /// </summary>
        bool InitDbConnection(string passWord);

        bool CloseDbConnection();

        /// <summary>
        /// Prepares the collections the store uses.
        /// </summary>
        bool InitDB();
        string GetDecryptedDatabaseKey();

        /// <summary>
        /// To save the tunnel configuration JSON in the local litedb database
        /// </summary>
        /// <param name="response">Response body</param>
        /// <param name="configUuid">Configuration UUID</param>
        /// <param name="ogUuid">OG UUID</param>
        bool SaveTunnelConfigurationJson(string response, string deviceUdid, string configUuid, string ogUuid, bool userProfile, string tunnelMode, string connectionName, string server, string profileUuid, bool isUserProfileEnabled);

        #endregion
    }
}
