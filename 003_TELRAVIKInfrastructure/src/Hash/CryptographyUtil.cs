/*
 * Encrypts and decrypts strings with Rijndael in CBC mode. Encrypt turns UTF-8 text into Base64
 * ciphertext, and Decrypt reverses it. Both derive a 32-byte key from the password and the ASCII
 * salt with Rfc2898DeriveBytes at its default iteration count, and both take the IV as ASCII
 * bytes. The same key, salt and IV must therefore be passed to both methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TELRAVIK.Infrastructure.Hash
{
    public static class CryptographyUtil
    {
        public static string Encrypt(string key, string saltkey, string iv, string plainText)
        {
            byte[] encrypted;
            try
            {
                byte[] key2 = Encoding.UTF8.GetBytes(plainText);
                byte[] pdbyte = Encoding.ASCII.GetBytes(saltkey);
                Rfc2898DeriveBytes rfc = new Rfc2898DeriveBytes(key, pdbyte);
                byte[] rgbKey = rfc.GetBytes(32);
                // Zero padding fills the last 16-byte block with 0x00 bytes, so 20 text bytes
                // become 32 ciphertext bytes; the IV must encode to exactly 16 ASCII bytes or
                // CreateEncryptor throws.
                ICryptoTransform transform = new RijndaelManaged
                {
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.Zeros
                }.CreateEncryptor(rgbKey, Encoding.ASCII.GetBytes(iv));
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(key2, 0, key2.Length);
                        cryptoStream.FlushFinalBlock();
                        // The array is read after FlushFinalBlock because that call writes the
                        // padded last block into the stream.
                        encrypted = memoryStream.ToArray();
                        cryptoStream.Close();
                    }
                    memoryStream.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return System.Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(string key, string saltkey, string iv, string encryptedText)
        {
            byte[] bytes;
            int count;
            try
            {
                byte[] key2 = System.Convert.FromBase64String(encryptedText);
                byte[] bytes2 = Encoding.ASCII.GetBytes(saltkey);
                Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(key, bytes2);
                byte[] rgbKey = rfc2898DeriveBytes.GetBytes(32);
                // No padding is removed on decryption, so the zero bytes that Encrypt added come
                // back as trailing NUL characters, which are trimmed at the end.
                ICryptoTransform transform = new RijndaelManaged
                {
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.None
                }.CreateDecryptor(rgbKey, Encoding.ASCII.GetBytes(iv));
                MemoryStream memoryStream = new MemoryStream(key2);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
                // Decrypted output is never longer than the ciphertext, so a buffer of that size
                // is enough; count records how many bytes the single Read produced.
                bytes = new byte[key2.Length];
                count = cryptoStream.Read(bytes, 0, bytes.Length);
                memoryStream.Close();
                cryptoStream.Close();
            }
            catch (Exception)
            {
                throw;
            }
            // TrimEnd removes the zero padding, and it also removes any NUL characters that ended
            // the original text.
            return Encoding.UTF8.GetString(bytes, 0, count).TrimEnd("\0".ToCharArray());
        }
    }
}
