namespace Enrollment.Entity
{
    /// <summary>
    /// Request Type for enrollment
    /// </summary>
    public enum EnrollmentRequestType
    {
        /// <summary>
        /// Unknow request type
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// request to discover server URL and group id by sending user email
        /// </summary>
        DiscoverEmail = 121,
        /// <summary>
        /// request to validate group identifier
        /// </summary>
        ValidateGroupIdentifier = 1,
        /// <summary>
        ///  request to do saml authentication
        /// </summary>
        DoSamlAuthentication = 3,
        /// <summary>
        /// request to validate login credentials
        /// </summary>
        ValidateLoginCredentials = 4,
        /// <summary>
        /// request to validate authentication token
        /// </summary>
        ValidateAuthenticationToken = 8,
        /// <summary>
        /// request to validate device details
        /// </summary>
        ValidateDeviceDetails = 9,
        /// <summary>
        /// request to check enrollment status and get the token
        /// </summary>
        CheckEnrollmentStatus = 12,
        /// <summary>
        /// local request to open saml redirection page
        /// </summary>
        SamlRedirectionPage = 100,
        /// <summary>
        /// local request to open email enrollment page
        /// </summary>
        EmailEnrollmentPage = 119,
        /// <summary>
        /// local request to indicate enrollment completed
        /// </summary>
        EnrollmentCompleted = 120,
        /// <summary>
        /// to be able to close enrollment dilaog
        /// </summary>
        EnrollmentInProgress = 122,
        /// <summary>
        /// server step: the server and group are known, ask for the group identifier
        /// </summary>
        ServerUrl = ValidateGroupIdentifier,
        /// <summary>
        /// server step: the group signs in with user name and password
        /// </summary>
        Credential = 2,
        /// <summary>
        /// server step: the group signs in through the SAML identity provider
        /// </summary>
        ExternalBrowser = DoSamlAuthentication,
        /// <summary>
        /// server step: the SAML identity provider page opens in the wizard
        /// </summary>
        EmbeddedBrowser = SamlRedirectionPage,
        /// <summary>
        /// server step: the answer carries the TokenUrl whose one-time token enrolls the device
        /// </summary>
        HandleAuthAndEnrollAsync = ValidateAuthenticationToken,
        /// <summary>
        /// local request to enroll the user that the SAML identity provider signed in
        /// </summary>
        EnrollSamlUser = HandleAuthAndEnrollAsync,
        /// <summary>
        /// local request to go back to the email enrollment page
        /// </summary>
        WizardCompleteText = EmailEnrollmentPage,
    }

    /// <summary>
    /// Platform codes are explicit numbers and not in order, so values must not be renumbered or
    /// reordered.
    /// </summary>
    public enum PlatformType
    {
        UnKnown = 0,
        WinPc = 9,
        WinRT = 12,
        MacOs = 10
    }
}
