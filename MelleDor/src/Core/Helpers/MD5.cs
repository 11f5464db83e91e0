using System.Text;

namespace MelleDor.Core.Helpers
{
    public static class MD5
    {
        /// <summary>
        /// The MD5 hash of the text's UTF-8 bytes, as 32 lower-case hex digits.
        /// </summary>
        public static string GetHash(string text)
        {
            var hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
            return System.Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
