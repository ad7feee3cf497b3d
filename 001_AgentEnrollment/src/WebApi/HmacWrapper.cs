/*
 * Builds device HMAC authentication headers for an outgoing request through abstract header hooks
 * that a subclass binds to a concrete HTTP client. A SignPayload call first runs Initialize, which
 * stores the method, date, device id, key, group id and lowercased host and path in instance
 * fields. AddAuthHeaders then writes the fixed scheme headers and an Authorization value made of
 * the device id, a colon and the signature. GenerateSignature builds the signed string from those
 * fields and from headers read back through GetHeader, so headers the subclass already holds take
 * part. The fields keep the last call's values, so one instance serves one request at a time.
 */
using System;
using System.Globalization;
using System.Text;

namespace AgentEnrollment.WebApi
{
    public abstract class HmacWrapper
    {
        private const string Version = "1";
        /// <summary>
        /// Used as the HMAC key only when no key bytes were passed; it is read as UTF-8 text.
        /// </summary>
        string key = string.Empty;
        string groupId = string.Empty;
        string deviceUid = string.Empty;
        string verb = string.Empty;
        string canonicalizedHeaders = string.Empty;
        string canonicalizedResource = string.Empty;
        /// <summary>
        /// Format of the single canonicalized header line; with device id abc it becomes
        /// "aw-device-uid:abc" followed by a newline.
        /// </summary>
        private const string CHeaderFormat = "aw-device-uid:{0}\n";
        private byte[] hmacKeyBytes;
        private byte[] requestBody;
        private string date;
        private Uri requestUrl;
        private string contentType;

        /// <summary>
        /// Must return null for an absent header, since GenerateSignature turns null into an empty
        /// line.
        /// </summary>
        protected abstract string GetHeader(string key);

        protected abstract void AddHeader(string key, string value);

        protected abstract void AddContentType(string value);

        protected abstract void AddContentLength(int value);

        protected abstract void AddRequestMethod(string value);

        protected abstract string GenerateSignedBody(byte[] value);

        protected abstract string ComputeSignature(byte[] hmacKeyBytes, string signature);

        public void SignPayload(Uri requestUrl, string requestMethod, string deviceUdid, string hmacToken, string contentType, byte[] requestBody, string bundleId, byte[] hmacTokenBytes)
        {
            // DateTime.MinValue tells Initialize to date the request from the local UTC clock.
            this.Initialize(requestUrl, requestMethod, deviceUdid, hmacToken, contentType, requestBody, bundleId, hmacTokenBytes, DateTime.MinValue);
            this.AddAuthHeaders();
        }

        public void SignPayload(Uri requestUrl, string requestMethod, string deviceUdid, string hmacToken, string contentType, byte[] requestBody, string bundleId, byte[] hmacTokenBytes, DateTime serverDateTime)
        {
            this.Initialize(requestUrl, requestMethod, deviceUdid, hmacToken, contentType, requestBody, bundleId, hmacTokenBytes, serverDateTime);
            this.AddAuthHeaders();
        }

        private void AddAuthHeaders()
        {
            this.AddHeader("aw-auth-signature-version", Version);
            this.AddHeader("aw-auth-signature-method", "HMAC-SHA256");
            this.AddHeader("aw-auth-realm", "device");
            this.AddHeader("aw-device-uid", this.deviceUid);
            this.AddHeader("aw-auth-group-id", this.groupId);
            // Content-Type is added before the Authorization value is computed, because
            // GenerateSignature reads it back through GetHeader.
            this.AddContentType(this.contentType);
            this.AddHeader("Date", this.date);
            // The byte key wins over the text key. Signing happens here, after the headers above,
            // so the signed string sees the Content-Type just added; Accept-Language is added
            // afterwards and is not signed.
            this.AddHeader("Authorization", this.deviceUid + ":" + ComputeSignature(hmacKeyBytes ?? Encoding.UTF8.GetBytes(key), GenerateSignature()));
            this.AddHeader("Accept-Language", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        }

        /// <summary>
        /// Canonical string: the verb and nine header values, each on its own line with absent
        /// headers as empty lines, then the device-uid line, the lowercased host and path, and the
        /// subclass's body text. A GET with no optional headers and device id abc gives GET, three
        /// empty lines, the date, five empty lines, "aw-device-uid:abc", then host and path.
        /// </summary>
        private string GenerateSignature()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.verb + "\n");
            sb.Append((this.GetHeader("Content-Encoding") ?? string.Empty) + "\n");
            sb.Append((this.GetHeader("Content-Language") ?? string.Empty) + "\n");
            sb.Append((this.GetHeader("Content-Type") ?? string.Empty) + "\n");
            sb.Append(this.date + "\n");
            sb.Append((this.GetHeader("If-Modified-Since") ?? string.Empty) + "\n");
            sb.Append((this.GetHeader("If-Match") ?? string.Empty) + "\n");
            sb.Append((this.GetHeader("If-None-Match") ?? string.Empty) + "\n");
            sb.Append((this.GetHeader("If-Unmodified-Since") ?? string.Empty) + "\n");
            sb.Append((this.GetHeader("Range") ?? string.Empty) + "\n");
            sb.Append(this.canonicalizedHeaders);
            sb.Append(this.canonicalizedResource);
            sb.Append(this.GenerateSignedBody(this.requestBody));

            return sb.ToString();
        }

        /// <summary>
        /// Formats month/day/year hour:minute:second from integer parts with no zero padding, so
        /// minute 5 prints as 5, not 05. The hour uses a 24-hour clock, and MinValue falls back to
        /// the current UTC time.
        /// </summary>
        private string HMACDate(DateTime serverDateTime)
        {
            if (serverDateTime == DateTime.MinValue)
                serverDateTime = DateTime.UtcNow;
            return string.Format
            (
                "{0}/{1}/{2} {3}:{4}:{5}",
                serverDateTime.Month,
                serverDateTime.Day,
                serverDateTime.Year,
                serverDateTime.Hour,
                serverDateTime.Minute,
                serverDateTime.Second
            );
        }

        private void Initialize(Uri requestUrl, string requestMethod, string deviceUdid, string hmacToken, string contentType, byte[] requestBody, string bundleId, byte[] hmacTokenBytes, DateTime serverDateTime)
        {
            // The method header goes on before the other fields are set; the verb is also kept as
            // the first signed line.
            this.AddRequestMethod(requestMethod);
            this.requestUrl = requestUrl;
            this.verb = requestMethod;
            this.date = HMACDate((serverDateTime == DateTime.MinValue) ? DateTime.UtcNow: serverDateTime);
            this.deviceUid = deviceUdid;
            this.hmacKeyBytes = hmacTokenBytes;
            // When key bytes are given, key keeps whatever it held before; AddAuthHeaders does not
            // read it in that case.
            if (this.hmacKeyBytes == null)
                this.key = hmacToken;
            this.groupId = bundleId;
            this.canonicalizedHeaders = string.Format(HmacWrapper.CHeaderFormat, this.deviceUid);
            // Needs requestUrl, which is set above. The query is not part of AbsolutePath, so host
            // Api.Host with path /Dev/Enroll?x=1 gives api.host/dev/enroll.
            this.canonicalizedResource = this.GetCanonicalizedResource();
            this.contentType = contentType;
            // A null body adds no length.
            if (requestBody != null)
            {
                this.AddContentLength(requestBody.Length);
            }
            this.requestBody = requestBody;
        }

        private string GetCanonicalizedResource()
        {
            return this.requestUrl.Host.ToLowerInvariant() + this.requestUrl.AbsolutePath.ToLowerInvariant();
        }
    }
}
