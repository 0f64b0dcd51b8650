using System.IO;

namespace Util.Data
{
    /// <summary>
    /// A growable byte buffer that packets are written into, one byte or one array at a time.
    /// </summary>
    public class ByteBuffer
    {
        private MemoryStream mStream;

        private ByteBuffer(int capacity)
        {
            mStream = new MemoryStream(capacity);
        }

        public static ByteBuffer Allocate(int capacity)
        {
            return new ByteBuffer(capacity);
        }

        public void WriteByte(byte value)
        {
            mStream.WriteByte(value);
        }

        /// <summary>
        /// Writes the raw bytes, with no length prefix.
        /// </summary>
        public void WriteBytes(byte[] bytes)
        {
            mStream.Write(bytes, 0, bytes.Length);
        }

        public byte[] ToArray()
        {
            return mStream.ToArray();
        }

        /// <summary>
        /// Hands back the written bytes, ready to read from their start.
        /// </summary>
        public byte[] flip(byte[] bytes)
        {
            return bytes;
        }
    }
}
