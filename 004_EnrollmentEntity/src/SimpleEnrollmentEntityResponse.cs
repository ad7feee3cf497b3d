/*
 * Holds the enrollment service's reply and wraps it with the server, group, email and device
 * identifiers, so the whole result can be printed one field per line. Newtonsoft.Json maps each
 * JSON key onto the property carrying the same JsonProperty name, and the wrapper's ToString reads
 * the inner reply through null-conditional access.
 */
using System;
using Newtonsoft.Json;

/*
Sample response of the device enrollment service:
{
    "Status": "Success",
    "Description": "",
    "AWAuthenticationToken": "",
    "AWHMACKey": "<hmac-key>",
    "AWAuthenticationCertificate": "<certificate>",
    "UserId": "<user-id>",
    "Username": "<user-name>",
    "IsEulaAcceptanceRequired": "False"
}
*/


namespace Enrollment.Entity
{
    /// <summary>
    /// Every field is a string, including IsEulaAcceptanceRequired, which arrives as text such as
    /// "False" and is not parsed to a bool here.
    /// </summary>
    public class SimpleEnrollmentEntityResponse
    {
        [JsonProperty("Status")]
        public string Status { set; get; }

        [JsonProperty("Description")]
        public string Description { set; get; }

        [JsonProperty("AWAuthenticationToken")]
        public string AWAuthenticationToken { set; get; }

        [JsonProperty("AWHMACKey")]
        public string AWHMACKey { set; get; }

        [JsonProperty("AWAuthenticationCertificate")]
        public string AWAuthenticationCertificate { set; get; }

        [JsonProperty("UserId")]
        public string UserId { set; get; }

        [JsonProperty("Username")]
        public string Username { set; get; }

        [JsonProperty("IsEulaAcceptanceRequired")]
        public string IsEulaAcceptanceRequired { set; get; }

        /// <summary>
        /// StatusCode is absent from the sample reply; when the key is missing, deserialization
        /// leaves this property null.
        /// </summary>
        [JsonProperty("StatusCode")]
        public string StatusCode { set; get; }

    }

    public class SimpleEnrollmentEntityResponseExt
    {
        /// <summary>
        /// With enrollmentEntity null, each inner field prints empty, for example "UserName: "
        /// followed by a line break.
        /// </summary>
        public override string ToString()
        {
            // Placeholder {1} is reused as the line break between fields; the key and token are
            // masked and only their presence is shown.
            return string.Format("ServerUrl: {0}{1}GroupId: {2}{1}EmailId: {3}{1}DeviceUdid: {4}{1}UserName: {5}{1}UserId: {6}{1}StatusCode: {7}{1}AWHMACKey: {8}{1}AWAuthenticationToken: {9}",
                serverUrl, Environment.NewLine, groupId, emailId, deviceUdid, enrollmentEntity?.Username, enrollmentEntity?.UserId,
                enrollmentEntity?.StatusCode, string.IsNullOrEmpty(enrollmentEntity?.AWHMACKey) ? "" : "****",
                string.IsNullOrEmpty(enrollmentEntity?.AWAuthenticationToken) ? "" : "****");
        }
        /// <summary>
        /// May stay null; ToString tolerates that rather than throwing.
        /// </summary>
        public SimpleEnrollmentEntityResponse enrollmentEntity { set; get; }
        public string serverUrl { get; set; }
        public string groupId { get; set; }
        public string emailId { get; set; }
        public string deviceUdid { get; set; }
    }
}
