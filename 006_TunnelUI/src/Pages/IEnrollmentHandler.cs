using System.Threading.Tasks;
using AgentEnrollment.WebApi;

namespace TunnelUI.Pages
{
    /// <summary>
    /// This Interface is to call the required method on the specific page.
    /// </summary>
    public interface IEnrollmentHandler
    {
        /// <summary>
        /// Each page supplies its own request handling and returns its result asynchronously.
        /// </summary>
        Task<WebHandlerResponse> ProcessRequest();
    }
}
