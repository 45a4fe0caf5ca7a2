/*
 * Builds random strings by drawing each character independently and uniformly from an alphabet
 * with RandomNumberGenerator.GetInt32: digits only for one-time codes, and the 62 letters and
 * digits for keys.
 */
using System.Security.Cryptography;
using System.Text;

namespace Ethics.HelperModules.CommonClass
{
    /// <summary>
    /// Random codes and keys from a cryptographic random source.
    /// </summary>
    public static class PasswordUtility
    {
        private const string KeyChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static string GenerateOTPRandomNo(int length)
        {
            return RandomString("0123456789", length);
        }

        public static string GetUniqueKey(int size)
        {
            return RandomString(KeyChars, size);
        }

        private static string RandomString(string chars, int length)
        {
            // A length of 0 gives an empty string; a negative length throws here, in the
            // StringBuilder constructor.
            StringBuilder sb = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                sb.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
            }
            return sb.ToString();
        }
    }
}
