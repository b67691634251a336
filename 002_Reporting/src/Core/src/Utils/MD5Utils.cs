using System.Security.Cryptography;

namespace Lanvevo.AntiMalware.Core.Utils
{
    public static class MD5Utils
    {
        /// <summary>
        /// The MD5 of the bytes in lower-case hex.
        /// </summary>
        public static string ComputeMD5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return System.BitConverter.ToString(md5.ComputeHash(data)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
