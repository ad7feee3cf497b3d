using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace VPNCommon.CaptivePortal
{
    /// <summary>
    /// Asks the connectivity probe URL without following redirects: a captive portal answers with
    /// a redirect or with a page other than the probe's own text. No answer at all is no portal.
    /// </summary>
    public class CaptivePortalDetector
    {
        private const string ProbeContent = "Microsoft Connect Test";
        private static readonly Log4Net Logger = Log4Net.GetLogger();

        public async Task<bool> IsCaptivePortalAsync()
        {
            try
            {
                using (var handler = new HttpClientHandler { AllowAutoRedirect = false })
                using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(Constants.CONNECT_TIMEOUT) })
                using (var response = await client.GetAsync(Constants.CaptivePortalProbeBaseUrl).ConfigureAwait(false))
                {
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return response.StatusCode != HttpStatusCode.OK || !content.StartsWith(ProbeContent, StringComparison.Ordinal);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(IsCaptivePortalAsync));
                return false;
            }
        }
    }
}
