namespace Enrollment.Entity
{
    /// <summary>
    /// if the auth type requested is normal 
    /// sample Json:
    ///{
    ///	"Header":{"SessionId":"e8095720-0b35-11e7-b4ae-68f728bd58bc"},
    ///	"NextStep":{"Type":2},
    ///	"authenticationType":"NORMAL"
    ///}
    /// </summary>
    public class NormalAuthTypeEntity
    {
        /// <summary>
        /// Normal or SAML
        /// </summary>
        public string authenticationType { get; set; }
    }
}
