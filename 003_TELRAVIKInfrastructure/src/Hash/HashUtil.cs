/*
 * Returns the SHA-256 digest of a string's ASCII bytes as 64 lowercase hex characters. Characters
 * outside ASCII are encoded as '?' before hashing.
 */
using System.Text;
using System.Security.Cryptography;

namespace TELRAVIK.Infrastructure.Hash
{
  public static class HashUtil
  {
    public static string SHA256(string text)
    {
      var oSHA256Managed = new SHA256Managed();

      var hashedValue = string.Empty;

      byte[] array = oSHA256Managed.ComputeHash(Encoding.ASCII.GetBytes(text), 0, Encoding.ASCII.GetByteCount(text));

      foreach (byte b in array)
      {
        hashedValue += b.ToString("x2");
      }

      return hashedValue;
    }
  }
}
