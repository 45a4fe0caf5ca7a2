/*
 * Encrypts and decrypts text with AES-CBC. Each call builds a freshly configured Aes through
 * CreateAes from the stored key and IV bytes, then disposes it, so text decrypts only on an
 * instance made from the same two strings.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ethics.HelperModules.CommonClass
{
    /// <summary>
    /// AES-CBC with PKCS7 padding; key (16, 24 or 32 characters) and IV (16 characters) are taken
    /// as their UTF-8 bytes, and the cipher text travels as Base64.
    /// </summary>
    public class AESCryptography
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public AESCryptography(string key, string iv)
        {
            // Both strings are used byte for byte, not hashed. The key's UTF-8 form must be 16, 24
            // or 32 bytes and the IV's 16, or setting them in CreateAes throws on first use, not
            // here.
            _key = Encoding.UTF8.GetBytes(key);
            _iv = Encoding.UTF8.GetBytes(iv);
        }

        public string EncryptStringAES(string plainText)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                // Padding always adds 1 to 16 bytes: a 5-byte text, or an empty one, gives one
                // 16-byte block, which is 24 Base64 characters.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        public string DecryptStringAES(string cipherText)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }

        private Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = _key;
            aes.IV = _iv;
            return aes;
        }
    }
}
