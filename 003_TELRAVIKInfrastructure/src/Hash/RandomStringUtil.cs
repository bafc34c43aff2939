/*
 * Builds a string of the requested length from uppercase letters and digits, drawing one
 * cryptographic random byte per character and mapping it by modulo 36.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TELRAVIK.Infrastructure.Hash
{
    public static class RandomStringUtil
    {
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            byte[] randomBytes = new byte[length];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(randomBytes);
            }
            // For example, byte 200 gives 200 % 36 = 20, which maps to 'U'; a length of 0 gives an
            // empty string.
            return new string(randomBytes
              .Select(b => chars[b % chars.Length]).ToArray());
        }
    }
}
