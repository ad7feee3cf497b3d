using System;
using System.Threading.Tasks;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Writes objects to a stream and reads them back as strings, one message at a time.
    /// </summary>
    public interface IStreamString : IDisposable
    {
        void Write(object message);

        Task WriteAsync(object message);

        string Read();

        Task<string> ReadAsync();
    }
}
