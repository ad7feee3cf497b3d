using VPNCommon;

namespace TunnelClient
{
    /// <summary>
    /// The SAML redirect that the gateway asks for while the tunnel connects. The UI polls the
    /// flag, opens the URL and hands the assertion to AbstractFlow.Callback_SendMultiAuthDataToServer.
    /// </summary>
    public class SamlAuthHandler
    {
        private readonly TunnelClient tunnelClient;
        private string samlRedirectUrl = string.Empty;
        private bool samlRedirectUrlFlag;

        internal SamlAuthHandler(TunnelClient tunnelClient)
        {
            this.tunnelClient = tunnelClient;
        }

        public bool GetSAMLRedirectURLFlag()
        {
            return samlRedirectUrlFlag;
        }

        public string GetSAMLRedirectURL()
        {
            return samlRedirectUrl;
        }

        public void ResetSAMLRedirectURLandURLFlag()
        {
            samlRedirectUrl = string.Empty;
            samlRedirectUrlFlag = false;
        }

        /// <summary>
        /// The UI could not sign in: a tunnel that waits for the assertion gives up.
        /// </summary>
        public void OnSamlUIError()
        {
            if (tunnelClient.VpnState == VPN_STATE.VPN_CONNECTING)
            {
                tunnelClient.Disconnect(VPN_DISCONNECTED_REASON.VPN_SAML_AUTH_FAILED);
            }
        }

        internal void OnSamlRedirect(string redirectUrl)
        {
            samlRedirectUrl = redirectUrl;
            samlRedirectUrlFlag = true;
        }
    }
}
