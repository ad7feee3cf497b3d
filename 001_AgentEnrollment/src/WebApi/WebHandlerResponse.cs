/*
 * Plain holder for a handler's response text, success flag, device id and error code.
 */
namespace AgentEnrollment.WebApi
{
    public class WebHandlerResponse
    {
        public string Response { get; set; }
        public bool Success { get; set; }
        public string deviceUdid { get; set; }
        public int ErrorCode { get; set; }
    }
}
