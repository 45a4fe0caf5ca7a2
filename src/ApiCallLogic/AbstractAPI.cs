/*
 * Caches a bearer token in an encrypted text file under TokenDirPath and holds the connection
 * settings copied from an ICallAPI. The ApiToken getter loads the token lazily:
 * ValidateAndGenerateFilePath finds or creates the file and recycles it once it is more than an
 * hour old, and GetSetTokenIntoFile decrypts the file's text. Subclasses store a new token through
 * GetSetTokenIntoFile with "Set", which also updates the in-memory copy that ApiToken returns.
 */
using Ethics.HelperModules.ExtensionMethods;
using Ethics.HelperModules.Logging;
using System;
using System.IO;
using System.Text;

namespace Ethics.HelperModules.ApiCallLogic
{
    public abstract class AbstractAPI:ICallAPI
    {
        private string _apiToken = string.Empty;
        public AbstractAPI(ICallAPI obj)
        {
            // When obj gives no folder, the token file goes in the application base directory
            // joined with RelativeSearchPath; a null RelativeSearchPath adds nothing to the
            // string.
            this.TokenDirPath = string.IsNullOrEmpty(obj.TokenDirPath) ? AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.RelativeSearchPath : obj.TokenDirPath;
            this.LoginAPIEndPoint = obj.LoginAPIEndPoint;
            this.UserName = obj.UserName;
            this.Password = obj.Password;
            this.BaseAddress = obj.BaseAddress;
        }

        public string TokenDirPath { get; set; }
        public string LoginAPIEndPoint { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }

        public string BaseAddress { get; set; }

        internal string ApiToken
        {
            get
            {
                // The file is read only while the cached value is empty, so a read that yields an
                // empty string is tried again on the next get.
                if (string.IsNullOrEmpty(_apiToken))
                {
                    var filpath = this.ValidateAndGenerateFilePath();
                    if (!string.IsNullOrEmpty(filpath))
                        _apiToken = this.GetSetTokenIntoFile(string.Empty, "Get", filpath);
                }
                return _apiToken;
            }
        }

        /// <summary>
        /// validateAndGenerateFilePath => repossible to validate and return the token file path
        /// if file not exist then generate new one and validate old file valid for 1 hour later remove old and regenerate new
        /// </summary>
        /// <returns></returns>
        public string ValidateAndGenerateFilePath()
        {
            try
            {
                DateTime curDate = DateTime.Now;
                // The file name is fixed, so instances that share a TokenDirPath share one cached
                // token.
                string retFilePath = $"{this.TokenDirPath}\\EILKEY.txt";
                if (File.Exists(retFilePath))
                {
                    DateTime createdTime = File.GetCreationTime(retFilePath);

                    //calculate hours passed since the file was created
                    double diffHoures = DateTime.Now.Subtract(createdTime).TotalHours;
                    // Age is measured from the file's creation time: at 90 minutes TotalHours is
                    // 1.5, so the file is deleted and recreated empty; at 59 minutes it is about
                    // 0.98 and is kept.
                    if (diffHoures > 1)
                    {
                        File.Delete(retFilePath);
                        this.GenerateFile(retFilePath);
                    }
                    return retFilePath;
                }
                else if (!Logger.CheckDirectory(retFilePath))
                {
                    // An empty path tells ApiToken to skip the read when Logger.CheckDirectory
                    // returns false.
                    return string.Empty;
                }
                else
                {
                    this.GenerateFile(retFilePath);
                    return retFilePath;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// OpenOrCreate leaves an existing file's content untouched and otherwise creates an empty
        /// file; the stream is closed at once so later readers and writers can open the file.
        /// </summary>
        private void GenerateFile(string retFilePath)
        {
            FileStream fs = new FileStream(retFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            fs.Close();
        }
        /// <summary>
        /// read or write the encrypted token in the token file
        /// </summary>
        /// <param name="token"></param>
        /// <param name="type">type =>, Set / Get</param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        internal string GetSetTokenIntoFile(string token, string type, string filePath)
        {
            try
            {
                // Only the exact, case-sensitive "Set" writes; any other type value reads.
                if (type == "Set")
                {
                    // The in-memory copy is updated before the write, so it holds the new token
                    // even when the write fails and the method returns an empty string.
                    this._apiToken = token;
                    using (StreamWriter sw = new StreamWriter(filePath, false))
                    {
                        sw.WriteLine(token.ToAESSyncEncrypt());
                        sw.Flush();
                        sw.Close();
                    }
                }
                else
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader s = new StreamReader(fs, Encoding.UTF8))
                        {
                            return s.ReadToEnd().ToDecryptEncryptedText();
                        }
                    }
                }
                return string.Empty;
            }
            catch (Exception )
            {
                return "";
            }
        }
    }
}
