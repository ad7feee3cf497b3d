using System.Threading.Tasks;
using AgentEnrollment.Processor;
using AgentEnrollment.WebApi;
using TunnelUI.Pages;

namespace TunnelUI.ViewModel
{
    /// <summary>
    /// Checks the group identifier on the server; the answer's NextStep names how the group signs
    /// in.
    /// </summary>
    public class ValidateGroupIdentifierViewModel : IEnrollmentHandler
    {
        public ValidateGroupIdentifierViewModel(ValidateGroupIdentifier view)
        {
        }

        public string ServerUrl { get; set; }

        public string GroupId { get; set; }

        /// <summary>
        /// Never null: a failed call gives Success false and the server's description.
        /// </summary>
        public async Task<WebHandlerResponse> ProcessRequest()
        {
            return await EnrollmentProcessor.ValidateGroupIdentifier(ServerUrl, GroupId);
        }
    }
}
