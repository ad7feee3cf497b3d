namespace VPNCommon
{
    /// <summary>
    /// A v1.Authentication class. The following variables, at least, need to be retrieved from the server.
    /// </summary>
    public class AuthenticationDetails
    {
        /// <summary>
        /// Intended as server environment
        /// </summary>
        public string Issuer { get; set; }
        /// <summary>
        /// Endpoint and profile values the client needs before it can authenticate; every property
        /// stays null until assigned.
        /// </summary>
        public string OneTimeTokenUrl { get; set; }
        public string ScepCertificateUrl { get; set; }
        public string GetCertificateUrl { get; set; }
        public string ProfileUuid { get; set; }
        public string Type { get; set; }
    }
}
