/*
 * Creates a StreamString over a given stream. Each one gets the same protection wrapper supplied
 * at construction, so all streams from one factory handle bytes alike.
 */
using System.IO;

namespace EvviNo.Hub.HubApi.Common
{
    public class StreamStringFactory : IStreamStringFactory
    {
        private readonly IProtectedDataWrapper protectedDataWrapper;

        public StreamStringFactory(IProtectedDataWrapper protectedDataWrapper)
        {
            this.protectedDataWrapper = protectedDataWrapper;
        }

        public IStreamString Create(Stream stream)
        {
            return new StreamString(stream, this.protectedDataWrapper);
        }
    }
}
