/*
 * Builds a SQL Server connection string from a file holding Base64 text that Triple DES decrypts
 * to XML. The constructor reads the file at once, so ConStr is ready after construction and
 * MachieName is filled as a side effect. The first row of the XML's first table supplies the
 * server, login, password, database and machine name, which replace tokens in a fixed template.
 * IsConnectionValid checks any string by actually opening a connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Ethics.HelperModules.Logging;

namespace Ethics.HelperModules.ReadConnection
{
    public class ReadConnectionString
    {
        /// <summary>
        /// Empty when the file does not exist; still holds the unreplaced $ tokens when the XML
        /// yields no table or no row.
        /// </summary>
        public string ConStr { get; set; }
        public string MachieName { get; set; }
        /// <summary>
        /// Errors from decoding, decryption or XML parsing are not caught in readConnectionstring,
        /// so they escape from this constructor.
        /// </summary>
        public ReadConnectionString(string filePath)
        {
            ConStr = readConnectionstring(filePath);
        }
        /// <summary>
        /// Inverse of DecrytString, and must keep the same key, mode and padding or existing files
        /// become unreadable. PKCS7 always pads, so "abc" (3 bytes) becomes one 8-byte block and 12
        /// Base64 characters.
        /// </summary>
        public string EncryptString(string str)
        {
            var unicode = new UTF8Encoding();
            var bufEncodedStr = unicode.GetBytes(str);
            var tripleDes = new TripleDESCryptoServiceProvider();
            tripleDes.Key = Encoding.UTF8.GetBytes("<ENCRYPTION-KEY>");
            tripleDes.Mode = CipherMode.ECB;
            tripleDes.Padding = PaddingMode.PKCS7;
            ICryptoTransform transform = tripleDes.CreateEncryptor();
            var cipherBytes = transform.TransformFinalBlock(bufEncodedStr, 0, bufEncodedStr.Length);
            tripleDes.Clear();

            return Convert.ToBase64String(cipherBytes, 0, cipherBytes.Length);
        }

        /// <summary>
        /// Text that is not Base64 throws FormatException, and a mismatched key or corrupt data
        /// fails the PKCS7 padding check with a CryptographicException.
        /// </summary>
        public string DecrytString(string str)
        {
            var cipherBytes = Convert.FromBase64String(str);
            var tripleDes = new TripleDESCryptoServiceProvider();
            tripleDes.Key = Encoding.UTF8.GetBytes("<ENCRYPTION-KEY>");
            tripleDes.Mode = CipherMode.ECB;
            tripleDes.Padding = PaddingMode.PKCS7;
            ICryptoTransform transform = tripleDes.CreateDecryptor();
            var toret = transform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
            tripleDes.Clear();

            return Encoding.UTF8.GetString(toret);
        }
       
        public string readConnectionstring(string filePath)
        {
            string toret = string.Empty;
            FileInfo fi = new FileInfo(filePath);
            if (fi.Exists)
            {
                toret = @"Data Source=$ServerName;Initial Catalog=$DbName; Persist Security Info=True;User ID=$UName;Password=$Password;";
                string readText = File.ReadAllText(filePath);
                string decString = DecrytString(readText);
                StringReader theReader = new StringReader(decString);
                var ds = new DataSet();
                // With DTDs prohibited and no resolver, a DOCTYPE in the decrypted text makes
                // reading throw instead of loading anything external.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var xmlReader = XmlReader.Create(theReader, settings))
                {
                    ds.ReadXml(xmlReader);
                }
                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        // The schema is inferred from the XML, so these four columns must exist; a
                        // missing one throws ArgumentException out of the method, and only uPCName
                        // below is caught and logged.
                        string s_name = Convert.ToString(dt.Rows[0]["sName"]);
                        string u_name = Convert.ToString(dt.Rows[0]["uName"]);
                        string up = Convert.ToString(dt.Rows[0]["uPassword"]);
                        string dbName = Convert.ToString(dt.Rows[0]["uDbName"]);
                        try
                        {
                            MachieName = Convert.ToString(dt.Rows[0]["uPCName"]);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ex, LogType.Error);
                        }
                        toret = toret.Replace("$ServerName", s_name);
                        toret = toret.Replace("$DbName", dbName);
                        toret = toret.Replace("$UName", u_name);
                        toret = toret.Replace("$Password", up);
                    }
                }
            }
            return toret;
        }

        /// <summary>
        /// Returns true only when Open succeeds within the string's own timeout; the using block
        /// disposes the connection even when Open throws.
        /// </summary>
        public bool IsConnectionValid(string cnstr)
        {

            try
            {
                using (SqlConnection conn = new SqlConnection(cnstr))
                {
                    conn.Open();
                    conn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, an empty or malformed connection string included, means not valid.
                Logger.Log(ex, LogType.Error);
                return false;
            }

        }

    }
}
