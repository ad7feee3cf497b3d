/*
 * Gives one shared IWebCall, created as a WebCall on first access.
 */
namespace AgentEnrollment.WebApi
{
    public class WebCallWrapper
    {
        private static IWebCall webCall;
        public static IWebCall WebCall
        {
            get { return webCall ?? (webCall = new WebCall()); }
        }
    }
}
