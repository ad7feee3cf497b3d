namespace Enrollment.Entity
{
    /// <summary>
    /// The next step or page to show to the user, this step is decisive
    /// </summary>
    public class NextStep
    {
        /// <summary>
        /// The Value could be one of those
        /// GROUP_IDENTIFICATION = 1;
        ///USER_ENTRY_AUTHENTICATION = 2;
        ///SAML_AUTHENTICATION = 3;
        ///USER_LOGIN_VALIDATION = 4;
        ///USER_AUTH_TOKEN_VALIDATION = 8;
        ///DEVICE_DETAILS_VALIDATION = 9;
        ///USER_DEVICE_ENROLLMENT_COMPLETED = 12;
        /// </summary>
        public int Type { get; set; }
    }
}
