/*
 * Binds the HMAC signing hooks to one HttpClient by writing and reading its DefaultRequestHeaders,
 * so the signed headers go out with every request that client sends. The signature is HMAC-SHA256
 * over the UTF-8 canonical string, Base64-encoded, and the body adds nothing to it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using VPNCommon;

namespace AgentEnrollment.WebApi
{
    public class WsoHttpClient : HmacWrapper
    {
        private static readonly Log4Net Log = Log4Net.GetLogger();

        private readonly HttpClient request;
        /// <summary>
        /// Reused as the out target of each header lookup; it holds only the last lookup's values.
        /// </summary>
        private System.Collections.Generic.IEnumerable<string> values;

        public WsoHttpClient(HttpClient request)
        {
            this.request = request;
        }

        public HttpClient Request { get { return request; } }

        /// <summary>
        /// No Content-Length header is written, and the signature does not cover one.
        /// </summary>
        protected override void AddContentLength(int value) { return; }

        protected override void AddContentType(string value)
        {
            this.AddHeader("Content-Type", value);
        }

        protected override void AddRequestMethod(string value)
        {
            this.AddHeader("Method", value);
        }

        /// <summary>
        /// Returns null when the header is absent, which the signer turns into an empty line; with
        /// several values, only the first counts.
        /// </summary>
        protected override string GetHeader(string key)
        {
            if (!request.DefaultRequestHeaders.TryGetValues(key, out values))
            {
                return null;
            }

            return values.First();
        }

        /// <summary>
        /// Empty or null values are dropped, leaving any existing header as it was; a non-empty
        /// value replaces all existing values for that name.
        /// </summary>
        protected override void AddHeader(string key, string value)
        {
            if (!string.IsNullOrEmpty(value) &&
                this.request.DefaultRequestHeaders.Contains(key))
            {
                this.request.DefaultRequestHeaders.Remove(key);
                this.request.DefaultRequestHeaders.TryAddWithoutValidation(key, value);
            }
            else if (!string.IsNullOrEmpty(value))
	        {
                 this.request.DefaultRequestHeaders.TryAddWithoutValidation(key, value);
	        }
        }

        protected override string GenerateSignedBody(byte[] requestBody)
        {
            return string.Empty;
        }

        protected override string ComputeSignature(byte[] hmacKeyBytes, string signature){
            using (var hmac = new HMACSHA256(hmacKeyBytes))
            {
                var signatureBytes = Encoding.UTF8.GetBytes(signature);
                return Convert.ToBase64String(hmac.ComputeHash(signatureBytes));
            }
        }
    }
}
