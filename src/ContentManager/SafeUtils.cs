using System;
using System.IO;

namespace ContentManager
{
    public static class SafeUtils
    {
        /// <summary>
        /// Copies what is left of src into dst.
        /// </summary>
        public static void CopyFromStreamToStream(Stream src, Stream dst)
        {
            src.CopyTo(dst);
        }

        /// <summary>
        /// The bytes as hex pairs, the form that InvalidPasswordForm.EncodeSpecialStringToBytes reads.
        /// </summary>
        public static string BytesArrayToString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
