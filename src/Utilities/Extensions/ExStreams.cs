using System;
using System.IO;
using System.Text;

namespace Utilities.Extensions
{
    /// <summary>
    /// Lengths and strings as the content-pack format stores them: a uint is 4 bytes, little-endian;
    /// a string is its length in bytes, then its UTF-8 bytes.
    /// </summary>
    public static class ExStreams
    {
        public static void WriteStringToStream(this Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.WriteUINTToStream((uint)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static string RestoreStringFromStream(this Stream stream)
        {
            return Encoding.UTF8.GetString(ReadWhole(stream, (int)stream.RestoreUINTFromStream()));
        }

        public static void WriteUINTToStream(this Stream stream, uint value)
        {
            stream.Write(BitConverter.GetBytes(value), 0, 4);
        }

        public static uint RestoreUINTFromStream(this Stream stream)
        {
            return BitConverter.ToUInt32(ReadWhole(stream, 4), 0);
        }

        /// <summary>
        /// Reads count bytes, also from streams that return fewer at a time.
        /// </summary>
        private static byte[] ReadWhole(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0, read; done < count; done += read)
            {
                if ((read = stream.Read(buffer, done, count - done)) <= 0)
                    throw new EndOfStreamException();
            }
            return buffer;
        }
    }
}
