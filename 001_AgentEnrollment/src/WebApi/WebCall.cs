/*
 * Sends one authenticated GET per call and packs the status, headers and body text into a
 * WebCallResponse. GetDataAsync creates a fresh WsoHttpClient and copies the caller's headers onto
 * it. It then HMAC-signs the request, sets Basic authorization, or sends it with neither.
 * Transport failures are logged and rethrown, while a non-success status comes back in the
 * response instead of throwing.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using VPNCommon;

namespace AgentEnrollment.WebApi
{
    public class WebCall : IWebCall
    {
        private static readonly Log4Net Log = Log4Net.GetLogger();
        public async Task<WebCallResponse> GetDataAsync(WebCallRequest request)
        {
            // Sets the process-wide protocol choice, so it affects every other connection the
            // process makes through ServicePointManager.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;
            
            WsoHttpClient awRequest = new WsoHttpClient(new HttpClient());

            WebCallResponse response = new WebCallResponse();
            HttpResponseMessage apiResponse;

            // Extra headers must go on before signing: GenerateSignature reads headers such as
            // If-Match or Range back from the client, so they become part of the signature.
            AddExtraHeaders(request, awRequest);
            // Signing needs a non-empty Token even when TokenBytes is supplied; with IsHmac set
            // but no Token, the call falls back to Basic or to no authorization.
            if (request.IsHmac && !string.IsNullOrEmpty(request.Token))
            {
                // With an empty content type and a null body, nothing is added for either, and
                // their signed lines are empty.
                awRequest.SignPayload(request.Url, "GET", request.DeviceUid, request.Token, string.Empty, null, request.BundleId, request.TokenBytes, request.ServerDateTime);
            }
            else if (!string.IsNullOrEmpty(request.UserName))
            {
                awRequest.Request.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(request.UserName + ":" + request.Password)));
            }
            try
            {
                apiResponse = await awRequest.Request.GetAsync(request.Url);
                response.StatusCode = apiResponse.StatusCode;
                // An empty header value makes AddResponseHeader throw, which the general catch
                // below logs and rethrows.
                PopulateResponseHeader(apiResponse, response);
            }
            catch (HttpRequestException ex)
            {
                Log.ErrorLog(string.Format("An error occurred while getting the web request: {0}", ex.Message));
                if (ex.InnerException != null)
                {
                    Log.ErrorLog(string.Format("Inner Exception: {0}", ex.InnerException));
                }
                throw ex;
            }
            catch (Exception ex)
            {
                Log.ErrorLog(ex.Message);
                if (ex.InnerException != null)
                {
                    Log.ErrorLog(string.Format("Inner Exception: {0}", ex.InnerException));
                }
                throw ex;
            }
            
            // Read outside the try, so a failure here is not logged by the handlers above.
            response.ResponseContent = await apiResponse.Content.ReadAsStringAsync();

            return response;
        }

        private void AddExtraHeaders(WebCallRequest request, WsoHttpClient awRequest)
        {
            if (request.ExtraHeaders != null && request.ExtraHeaders.Count > 0)
            {
                foreach (var key in request.ExtraHeaders.Keys)
                {
                    awRequest.Request.DefaultRequestHeaders.TryAddWithoutValidation(key, request.ExtraHeaders[key]);
                }
            }
        }

        /// <summary>
        /// Copies only response headers; content headers such as Content-Type sit on the content
        /// and are not copied. A header with two values adds two entries under one key.
        /// </summary>
        private void PopulateResponseHeader(HttpResponseMessage response, WebCallResponse responseToSend)
        {
            if (response.Headers != null && response.Headers.Any())
            {
                var enumerator = response.Headers.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    foreach (string str in current.Value)
                    {
                        responseToSend.AddResponseHeader(enumerator.Current.Key, str);
                    }
                }
            }
        }

    }
}
