using System;
using System.Text;
using VPNCommon;

namespace TunnelClient
{
    public abstract class AbstractFlow
    {
        private static readonly StringBuilder multiAuthData = new StringBuilder();

        /// <summary>
        /// Hands the SAML assertion (or other multi-factor data) to the gateway that asked for it;
        /// data may come in pieces, the last one with isLastFragment. Throws when no tunnel is
        /// connected to take it.
        /// </summary>
        public static void Callback_SendMultiAuthDataToServer(string data, bool isLastFragment)
        {
            lock (multiAuthData)
            {
                multiAuthData.Append(data);
                if (!isLastFragment)
                {
                    return;
                }
                var assertion = Convert.ToBase64String(Encoding.UTF8.GetBytes(multiAuthData.ToString()));
                multiAuthData.Clear();
                if (ClientRunTimeAdapter.SendToGateway(VPN_OP_CODE.AW_MULTI_AUTH, assertion) != VPN_RESULT.VPN_OK)
                {
                    throw new InvalidOperationException("No tunnel is connected to take the multi-factor data.");
                }
            }
        }
    }
}
