/*
 * Hashes text with SHA-256 or SHA-512 to Base64, decodes Base64, and encrypts or decrypts through
 * AESCryptography. The key and IV are either passed in or taken from the process-wide pair in
 * AESKey. Objects other than strings are serialized to JSON before encryption, while strings are
 * encrypted as they are. UserRequest hides a token in the middle of a request string and
 * UserSendRequest splits such a string back into request and token, so the two must agree on the
 * token's position and length.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Ethics.HelperModules.CommonClass;
using Newtonsoft.Json.Serialization;

namespace Ethics.HelperModules.ExtensionMethods
{
    /// <summary>
    /// reqdet places token inside req at half the combined length minus one, e.g. req of 10 and
    /// token of 6 inserts at index 7; UserSendRequest takes a 10-character token apart again.
    /// </summary>
    public class UserRequest
    {
        public String req { get; set; }
        public String token { get; set; }
        public string reqdet
        {
            get
            {
                if (!string.IsNullOrEmpty(req) && !String.IsNullOrEmpty(token))
                {
                    //regular check of substring ->position should be half
                    var tempTotal = req + token;
                    var startLength = ((tempTotal.Length / 2) - 1);
                    // When token is at least four characters longer than req, the index passes the
                    // end of req and Insert throws; e.g. req 2 and token 6 give index 3.
                    return req.Insert(startLength, token);
                }

                return "";
            }
        }


    }
    
    // For Middleware Api Access to encrypt any request
    public class AESKey
    {
        /// <summary>
        /// Process-wide and not set by this code; until both are non-empty, the parameterless
        /// ToDecryptEncryptedText, ToAESEncrypt and ToAESSyncEncrypt return an empty string.
        /// </summary>
        public static string Key { get; set; }
        public static string Iv { get; set; }
    }
    public static class CryptoExtenstions
    {

        /// <summary>
        /// Hashes the UTF-8 bytes and Base64-encodes the 32-byte digest, giving 44 characters;
        /// ToConvertHash512's 64-byte digest gives 88.
        /// </summary>
        public static string ToConvertHash256(string input)
        {
            using HashAlgorithm shaM = new SHA256CryptoServiceProvider();
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hashed = shaM.ComputeHash(inputBytes);

            return Convert.ToBase64String(hashed);
        }
        public static string ToConvertHash512(string input)
        {
            using HashAlgorithm shaM = new SHA512CryptoServiceProvider();
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hashed = shaM.ComputeHash(inputBytes);

            return Convert.ToBase64String(hashed);
        }
        public static string FromBase64ToPlainText(this string val)
        {
            // Decodes as ASCII, so any byte above 127 becomes a question mark; null or empty input
            // gives an empty string, but text that is not valid Base64 throws FormatException.
            return (!string.IsNullOrEmpty(val) ? Encoding.ASCII.GetString(Convert.FromBase64String(val)) : string.Empty);
        }

        public static string ToDecryptEncryptedText(this string val,string key, string iv)
        {
            // Returns an empty string unless the text, key and IV are all non-empty; the
            // decryption itself belongs to AESCryptography.
            if(!string.IsNullOrEmpty(val) 
                && !string.IsNullOrEmpty(key) 
                && !string.IsNullOrEmpty(iv))
            {
                AESCryptography crypt = new AESCryptography(key,iv);
                return crypt.DecryptStringAES(val);
            }
            else
            {
                return string.Empty;
            }
        }
        public static string ToDecryptEncryptedText(this string val)
        {
            if (!string.IsNullOrEmpty(val)
                && !string.IsNullOrEmpty(AESKey.Key)
                && !string.IsNullOrEmpty(AESKey.Iv))
            {
                AESCryptography crypt = new AESCryptography(AESKey.Key, AESKey.Iv);
                return crypt.DecryptStringAES(val);
            }
            else
            {
                return string.Empty;
            }
        }
        public static string ToAESEncrypt(this object val,string key,string iv)
        {
            if(val!= null 
                && !string.IsNullOrEmpty(key)
                 && !string.IsNullOrEmpty(iv))
            {
                AESCryptography crypt = new AESCryptography(key, iv);
                // Only a value whose runtime type is exactly string is encrypted as raw text, with
                // no JSON quotes; everything else becomes JSON first.
                if (val.GetType() == typeof(string))
                {
                    return crypt.EncryptStringAES(val.ToString());
                }
                // Names become camelCase and nulls are omitted, e.g. an object with UserName "a"
                // and a null Code encrypts the text {"userName":"a"}.
                var seriliazeSetting = new JsonSerializerSettings 
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver(),
                        NullValueHandling = NullValueHandling.Ignore,
                    };
                var jsonText = JsonConvert.SerializeObject(val,seriliazeSetting);
                return crypt.EncryptStringAES(jsonText);
            }
            else
            {
                return string.Empty;
            }
        }

        public static string ToAESSyncEncrypt(this object val)
        {
            if (val != null
                && !string.IsNullOrEmpty(AESKey.Key)
                 && !string.IsNullOrEmpty(AESKey.Iv))
            {
                AESCryptography crypt = new AESCryptography(AESKey.Key, AESKey.Iv);
                if (val.GetType() == typeof(string))
                {
                    return crypt.EncryptStringAES(val.ToString());
                }
                var seriliazeSetting = new JsonSerializerSettings
                {
                    ContractResolver = new DefaultContractResolver(),
                    NullValueHandling = NullValueHandling.Ignore
                };
                var jsonText = JsonConvert.SerializeObject(val, seriliazeSetting);
                return crypt.EncryptStringAES(jsonText);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same as the key-and-IV overload, but uses the AESKey pair.
        /// </summary>
        public static string ToAESEncrypt(this object val)
        {
            if (val != null
                 && !string.IsNullOrEmpty(AESKey.Key)
                 && !string.IsNullOrEmpty(AESKey.Iv))
            {
                AESCryptography crypt = new AESCryptography(AESKey.Key, AESKey.Iv);
                if (val.GetType() == typeof(string))
                {
                    return crypt.EncryptStringAES(val.ToString());
                }
                var seriliazeSetting = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = NullValueHandling.Ignore,
                };
                var jsonText = JsonConvert.SerializeObject(val, seriliazeSetting);
                return crypt.EncryptStringAES(jsonText);
            }
            else
            {
                return string.Empty;
            }
        }
    }
    /// <summary>
    /// Takes out the 10-character token starting at half the length minus one (fewer where the
    /// string ends first) and leaves the rest as req; a string of length 1 gives a negative start
    /// and throws. A token of another length can't be told from the string alone.
    /// </summary>
    public class UserSendRequest
    {
        public UserSendRequest(string str)
        {
            // Null or empty input leaves req and token null.
            if (!string.IsNullOrEmpty(str))
            {
                var startLength = ((str.Length / 2) - 1);
                // Round trip: a 10-character req and a 10-character token make 20 characters with
                // the token inserted at 9; here the start is 20/2-1 = 9 and tokenLength is 10, so
                // both are recovered.
                var tokenLength = Math.Min(10, str.Length - startLength);
                var extractCode = str.Substring(startLength,tokenLength);
                var chars = str.ToCharArray().ToList<char>();
                chars.RemoveRange(startLength,tokenLength);
                req = string.Join("",chars.ToArray());
                token = extractCode;
            }
        }
        public string req { get; set; }
        public string token { get; set; }
    }
}
