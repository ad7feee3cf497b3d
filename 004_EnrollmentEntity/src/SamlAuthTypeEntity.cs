namespace Enrollment.Entity
{
    /// <summary>
    /// if the auth type requested is SAML
    /// sample Json
    ///{
    ///	"Header": { "SessionId": "e8095720-0b35-11e7-b4ae-68f728bd58bc"},
    ///	"NextStep": { "Type": 2},
    ///	"authenticationType": "SAML",
    ///	"EnableSAMLFor": "IDP_INITIATED" | "SP_INITIATED"
    ///}
    /// </summary>
    public class SamlAuthTypeEntity
    {
        /// <summary>
        /// The url to redirect the browser to for logging in as a Single Sign On system like Okta, OneLogin
        /// </summary>
        public string RedirectUrl { get; set; }
        /// <summary>
        /// Single Sign On systems like Okta, OneLogin have two methods of integration, Service Provider which is our case and Identity Provider
        /// </summary>
        public string EnableSAMLFor { get; set; }
    }
}
