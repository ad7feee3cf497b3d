/*
 * Holds the outcome of a web call: the status code, the body as text, and a map from each header
 * name to every value seen for it. WebCall fills StatusCode, ResponseHeaders and ResponseContent,
 * but it does not fill the Headers collection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace AgentEnrollment.WebApi
{
    public class WebCallResponse
    {
        private Dictionary<string, List<string>> responseHeaders = new Dictionary<string, List<string>>();
        private HttpStatusCode statusCode;
        private string responseContent;

        public HttpStatusCode StatusCode
        {
            get
            {
                return statusCode;
            }
            set
            {
                statusCode = value;
            }
        }

        public WebHeaderCollection Headers { get; set; }

        /// <summary>
        /// True for codes 200 through 299 inclusive; a 304 or a 199 gives false.
        /// </summary>
        public bool IsSuccessStatusCode
        {
            get
            {
                var _statusCode = (int)statusCode;
                if (_statusCode > 199 && _statusCode < 300)
                    return true;
                else
                    return false;
            }
        }

        public string ResponseContent
        {
            get
            {
                return responseContent;
            }
            set
            {
                responseContent = value;
            }
        }

        public Dictionary<string, List<string>> ResponseHeaders
        {
            get
            {
                return responseHeaders;
            }
            set
            {
                responseHeaders = value;
            }
        }

        /// <summary>
        /// Rejects null or empty keys and values with an exception, rebuilds the map if
        /// ResponseHeaders was set to null, and appends repeated keys, so two Set-Cookie calls
        /// leave one key with two values. Keys match case-sensitively, since the dictionary uses
        /// the default comparer.
        /// </summary>
        public void AddResponseHeader(string key, string value)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            {
                throw new Exception("Key or Value is Empty");
            }

            if (responseHeaders == null)
            {
                responseHeaders = new Dictionary<string, List<string>>();
            }

            if (responseHeaders.ContainsKey(key))
            {
                responseHeaders[key].Add(value);
            }
            else
            {
                responseHeaders.Add(key, new List<string> { value });
            }
        }
    }
}
