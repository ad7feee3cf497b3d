/*
 * Makes an IStreamString for reading and writing messages on a stream.
 */
using System.IO;

namespace EvviNo.Hub.HubApi.Common
{
    public interface IStreamStringFactory
    {
        IStreamString Create(Stream stream);
    }
}
