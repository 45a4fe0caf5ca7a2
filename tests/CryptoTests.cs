/*
 * Checks the string extensions for hashing, Base64 and AES, and the UserRequest/UserSendRequest
 * pair that hides a token inside a request string. AES is tried both with an explicit key and iv
 * and with the static AESKey values. The second test sets those static values and then clears the
 * key.
 */
using System.Security.Cryptography;
using Ethics.HelperModules.ExtensionMethods;
using Xunit;

namespace Ethics.HelperModules.Tests
{
    public class CryptoTests
    {
        /// <summary>
        /// A 32-character key and a 16-character iv, the lengths used by every AES call here.
        /// </summary>
        const string Key = "0123456789abcdef0123456789abcdef", Iv = "fedcba9876543210";

        /// <summary>
        /// Turns a CryptographicException from a mismatched key into null, so the test can assert
        /// that the wrong key never returns the plain text, whether or not decryption throws.
        /// </summary>
        static string TryDecrypt(string cipher, string key, string iv)
        {
            try { return cipher.ToDecryptEncryptedText(key, iv); }
            catch (CryptographicException) { return null; }
        }

        [Fact]
        public void HashesAndBase64()
        {
            // ToConvertHash256 and ToConvertHash512 return the digest as Base64 text.
            Assert.Equal("ungWv48Bz+pBQUDeXa4iI7ADYaOWF3qctBD/YfIAFa0=", CryptoExtenstions.ToConvertHash256("abc"));
            Assert.Equal("3a81oZNherrMQXNJriBBMRLm+k6JqX6iCp7u5ktV05ohkpkqJ0/BqDa6PCOj/uu9RU1EI2Q86A4qmslPpUyknw==", CryptoExtenstions.ToConvertHash512("abc"));
            Assert.Equal("hello", "aGVsbG8=".FromBase64ToPlainText());
            // Empty input gives empty output rather than an error.
            Assert.Equal("", "".FromBase64ToPlainText());
        }

        [Fact]
        public void Aes_RoundTripsWithGivenAndSharedKeys()
        {
            string cipher = "Store 42 ₹".ToAESEncrypt(Key, Iv);
            Assert.NotEqual("Store 42 ₹", cipher);
            Assert.Equal("Store 42 ₹", cipher.ToDecryptEncryptedText(Key, Iv));
            // ToAESEncrypt serializes an object to camel-case JSON and drops null members before
            // encrypting, so Name disappears and StoreId becomes storeId.
            Assert.Equal("{\"storeId\":1}", new { StoreId = 1, Name = (string)null }.ToAESEncrypt(Key, Iv).ToDecryptEncryptedText(Key, Iv));
            Assert.NotEqual("Store 42 ₹", TryDecrypt(cipher, "ffffffffffffffffffffffffffffffff", Iv));
            // An empty key or a null iv makes both directions return an empty string instead of
            // throwing.
            Assert.Equal("", "text".ToAESEncrypt("", Iv));
            Assert.Equal("", cipher.ToDecryptEncryptedText(Key, null));

            AESKey.Key = Key;
            AESKey.Iv = Iv;
            Assert.Equal("{\"storeId\":1}", new { StoreId = 1 }.ToAESEncrypt().ToDecryptEncryptedText());
            // ToAESSyncEncrypt keeps member names as declared (StoreId), and for a plain string it
            // gives the same cipher as ToAESEncrypt with the same key and iv.
            Assert.Equal("{\"StoreId\":1}", new { StoreId = 1 }.ToAESSyncEncrypt().ToDecryptEncryptedText());
            Assert.Equal(cipher, "Store 42 ₹".ToAESSyncEncrypt());
            // With no shared key, both encryption and decryption return an empty string.
            AESKey.Key = null;
            Assert.Equal("", "text".ToAESSyncEncrypt());
            Assert.Equal("", cipher.ToDecryptEncryptedText());
        }

        [Fact]
        public void UserRequest_HidesTokenThatUserSendRequestTakesOut()
        {
            var request = new UserRequest { req = "abcdefghijkl", token = "0123456789" };
            // reqdet inserts the token after the first ten characters of req: "abcdefghij" +
            // "0123456789" + "kl".
            Assert.Equal("abcdefghij0123456789kl", request.reqdet);
            var back = new UserSendRequest(request.reqdet);
            Assert.Equal(("abcdefghijkl", "0123456789"), (back.req, back.token));
            // A req of exactly ten characters puts the token at the end, and UserSendRequest still
            // splits it back.
            back = new UserSendRequest(new UserRequest { req = "abcdefghij", token = "0123456789" }.reqdet);
            Assert.Equal(("abcdefghij", "0123456789"), (back.req, back.token));
            // No token gives an empty reqdet, not the bare req.
            Assert.Equal("", new UserRequest { req = "abc" }.reqdet);
        }
    }
}
