using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace EvviNo.Hub.HubApi.Common
{
    /// <summary>
    /// Frames each message as a 4-byte length (little-endian) followed by that many bytes: the
    /// message as JSON in UTF-8, protected by the wrapper. Pipes are read in byte mode, so the
    /// length is what marks where a message ends.
    /// </summary>
    public class StreamString : IStreamString
    {
        private readonly Stream stream;
        private readonly IProtectedDataWrapper protectedDataWrapper;

        public StreamString(Stream stream, IProtectedDataWrapper protectedDataWrapper)
        {
            this.stream = stream;
            this.protectedDataWrapper = protectedDataWrapper;
        }

        public void Write(object message)
        {
            var frame = ToFrame(message);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        public async Task WriteAsync(object message)
        {
            var frame = ToFrame(message);
            await stream.WriteAsync(frame, 0, frame.Length).ConfigureAwait(false);
            await stream.FlushAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when the stream ends before a message starts.
        /// </summary>
        public string Read()
        {
            var length = new byte[4];
            if (!ReadFully(length, true)) return null;
            var data = new byte[BitConverter.ToInt32(length, 0)];
            ReadFully(data, false);
            return FromBytes(data);
        }

        public async Task<string> ReadAsync()
        {
            var length = new byte[4];
            if (!await ReadFullyAsync(length, true).ConfigureAwait(false)) return null;
            var data = new byte[BitConverter.ToInt32(length, 0)];
            await ReadFullyAsync(data, false).ConfigureAwait(false);
            return FromBytes(data);
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        private byte[] ToFrame(object message)
        {
            var data = protectedDataWrapper.Protect(Encoding.UTF8.GetBytes(ObjectSerialization.SerializeObject(message)));
            var frame = new byte[4 + data.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(data.Length), 0, frame, 0, 4);
            Buffer.BlockCopy(data, 0, frame, 4, data.Length);
            return frame;
        }

        private string FromBytes(byte[] data)
        {
            return Encoding.UTF8.GetString(protectedDataWrapper.Unprotect(data));
        }

        /// <summary>
        /// Fills the buffer. Returns false if the stream ends before the first byte of a message,
        /// and throws EndOfStreamException if it ends anywhere else.
        /// </summary>
        private bool ReadFully(byte[] buffer, bool messageStart)
        {
            for (int offset = 0, read; offset < buffer.Length; offset += read)
            {
                read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                {
                    if (offset == 0 && messageStart) return false;
                    throw new EndOfStreamException();
                }
            }
            return true;
        }

        private async Task<bool> ReadFullyAsync(byte[] buffer, bool messageStart)
        {
            for (int offset = 0, read; offset < buffer.Length; offset += read)
            {
                read = await stream.ReadAsync(buffer, offset, buffer.Length - offset).ConfigureAwait(false);
                if (read == 0)
                {
                    if (offset == 0 && messageStart) return false;
                    throw new EndOfStreamException();
                }
            }
            return true;
        }
    }
}
