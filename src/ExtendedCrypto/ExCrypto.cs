using System.IO;
using System.Security.Cryptography;

namespace ExtendedCrypto
{
    /// <summary>
    /// The 16-byte (MD5) hash that the content-pack format stores.
    /// </summary>
    public static class ExCrypto
    {
        public static byte[] ComputeHash(byte[] data)
        {
            using (var md5 = MD5.Create())
                return md5.ComputeHash(data);
        }

        /// <summary>
        /// Hashes the stream from its position to its end.
        /// </summary>
        public static byte[] ComputeHash(Stream stream)
        {
            using (var md5 = MD5.Create())
                return md5.ComputeHash(stream);
        }
    }
}
