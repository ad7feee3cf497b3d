/*
 * Abstracts one asynchronous web call that turns a request into a response.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace AgentEnrollment.WebApi
{
    public interface IWebCall
    {
        Task<WebCallResponse> GetDataAsync(WebCallRequest request);
    }
}
