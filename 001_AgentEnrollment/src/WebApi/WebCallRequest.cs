/*
 * Carries the inputs for one GetDataAsync call: the target URL, the HMAC switch and key, the group
 * and device ids used in signed headers, Basic credentials and extra request headers. The
 * constructors differ only in which of these they set. Those without an HMAC flag clear Token and
 * IsHmac, and the URL-only one leaves the strings null and the header map empty. TokenBytes,
 * UserName, Password and ServerDateTime are set only through their properties.
 */
using System;
using System.Collections.Generic;

namespace AgentEnrollment.WebApi
{
    public class WebCallRequest
    {
        public WebCallRequest(Uri url)
        {
            this.Url = url;
        }

        /// <summary>
        /// Extra headers stay as the empty map from the field initializer.
        /// </summary>
        public WebCallRequest(Uri url, string token, bool isHmac, string bundleId, string deviceUid)
        {
            Url = url;
            Token = token;
            IsHmac = isHmac;
            BundleId = bundleId;
            DeviceUid = deviceUid;
        }

        /// <summary>
        /// A null extraHeaders replaces the empty default; WebCall checks for null before reading
        /// it.
        /// </summary>
        public WebCallRequest(Uri url, string token, bool isHmac, Dictionary<string, string> extraHeaders, string bundleId, string deviceUid)
        {
            Url = url;
            Token = token;
            IsHmac = isHmac;
            BundleId = bundleId;
            DeviceUid = deviceUid;
            this.extraHeaders = extraHeaders;
        }

        /// <summary>
        /// Never signed: IsHmac is false and Token is empty, so bundleId and deviceUid are stored,
        /// but GetDataAsync does not send them.
        /// </summary>
        public WebCallRequest(Uri url, string bundleId, string deviceUid, Dictionary<string, string> extraHeaders)
        {
            Url = url;
            Token = String.Empty;
            IsHmac = false;
            BundleId = bundleId;
            DeviceUid = deviceUid;
            this.extraHeaders = extraHeaders;
        }

        /// <summary>
        /// Unsigned request with only extra headers; the ids become empty strings rather than null.
        /// </summary>
        public WebCallRequest(Uri url, Dictionary<string, string> extraHeaders)
        {
            Url = url;
            Token = String.Empty;
            IsHmac = false;
            BundleId = String.Empty;
            DeviceUid = String.Empty;
            this.extraHeaders = extraHeaders;
        }

        /// <summary>
        /// Same as the six-argument form, plus DataBytes.
        /// </summary>
        public WebCallRequest(Uri url, string token, bool isHmac, Dictionary<string, string> extraHeaders, string bundleId, string deviceUid, byte[] data)
        {
            Url = url;
            Token = token;
            IsHmac = isHmac;
            BundleId = bundleId;
            DeviceUid = deviceUid;
            this.extraHeaders = extraHeaders;
            DataBytes = data;
        }
        /// <summary>
        /// Same as the six-argument form, plus ContentType.
        /// </summary>
        public WebCallRequest(Uri url, string token, bool isHmac, Dictionary<string, string> extraHeaders, string bundleId, string deviceUid, string contentType)
        {
            Url = url;
            Token = token;
            IsHmac = isHmac;
            BundleId = bundleId;
            DeviceUid = deviceUid;
            this.extraHeaders = extraHeaders;
            ContentType = contentType;
        }

        /// <summary>
        /// ContentType and DataBytes are not read by WebCall.GetDataAsync; UserName and Password
        /// go out as Basic authorization on a request that is not signed.
        /// </summary>
        public Uri Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsHmac { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Raw HMAC key; when set, it is used in place of Token's UTF-8 bytes, but GetDataAsync
        /// still signs only if Token is non-empty.
        /// </summary>
        public byte[] TokenBytes { get; set; }
        public string BundleId { get; set; }
        public string DeviceUid { get; set; }
        /// <summary>
        /// The clock a signed request is dated with; DateTime.MinValue, the default, means the
        /// local clock.
        /// </summary>
        public DateTime ServerDateTime { get; set; }
        /// <summary>
        /// Starts empty so that constructors taking no header map yield a usable map; the setter
        /// and other constructors may store null.
        /// </summary>
        private Dictionary<string, string> extraHeaders = new Dictionary<string, string>();
        public Dictionary<string, string> ExtraHeaders
        {
            get
            {
                return this.extraHeaders;
            }
            set
            {
                this.extraHeaders = value;
            }
        }
        public string ContentType { get; set; }

        public byte[] DataBytes { get; set; }
    }
}
