/*
 * Writes log entries to one text file per day and LogType under baseDir, and uploads a day's error
 * entries to a JSON-RPC service. With IsJsonLog set, plain messages, exceptions and SQL errors are
 * turned into JSON by the calling thread's reused LogModel, and each appended entry is followed by
 * a comma line. A whole file therefore parses once wrapped in brackets. SendErrorLog reads such a
 * file, by default the previous day's error log, folds entries with equal messages into one with a
 * recurrence count, stamps store and client codes, then authenticates and posts the list. Writes
 * from all threads pass through one lock and one shared writer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Data.SqlClient;
using System.Data.Entity.Validation;
using Ethics.HelperModules.ExtensionMethods;

namespace Ethics.HelperModules.Logging
{
    #region " Exception Wrapper "
    public static class Logger
    {
        /// <summary>
        /// Not assigned anywhere below, so it stays true and the plain-text branches of
        /// ExceptionDetail, ParseSqlError and ToStackFrame are not taken.
        /// </summary>
        static bool IsJsonLog = true;

        /// <summary>
        /// ThreadStatic fields start null on every thread, and a field initializer would run only
        /// for the first, which is why jsonLog creates the instance on first use.
        /// </summary>
        [ThreadStatic]
        private static LogModel _log;

        /// <summary>
        /// When RelativeSearchPath is null the concatenation adds nothing, so the folder is the
        /// base directory with Logs appended directly.
        /// </summary>
        private static String _baseDir = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.RelativeSearchPath + "Logs";
        public static String baseDir
        {
            get
            {
                return _baseDir;
            }
            // Changing it moves later files, including the previous-day name SendErrorLog builds;
            // files already written stay where they are.
            set
            {
                _baseDir = value;
            }
        }

        /// <summary>
        /// One LogModel per thread is created lazily and reused by that thread's JSON entries, so
        /// each bindData call clears and overwrites the previous entry's fields.
        /// </summary>
        internal static LogModel jsonLog
        {
            get
            {
                if (_log == null) _log = new LogModel();
                return _log;
            }
        }

        /// <summary>
        /// This method log errors to the text file
        /// </summary>
        /// <returns>True/False</returns>
        public static Boolean Log(string Error, LogType Type)
        {
            // Text is wrapped only when it neither starts with { nor ends with }. Output of
            // ToStackFrame or ExceptionDetail, already a JSON entry, is written as is, and so is
            // any text having just one of those braces.
            if (IsJsonLog && (!Error.StartsWith("{") && !Error.EndsWith("}")))
            {
                Error = jsonLog.bindData(Error, null);
            }
            // Types other than Error and SqlError share the Log_ file.
            String strPathName = GetLogFilePath(Type);
            return WriteErrorLog(strPathName, Error);
        }

        /// <summary>
        /// This method will accept exception and decode exception Message, Source, stack trace
        /// </summary>
        public static Boolean Log(Exception Error, LogType Type)
        {
            String strPathName = GetLogFilePath(Type);
            // ExceptionDetail sends a SqlException passed as a plain Exception through the SQL
            // branch, so its number, procedure and server are kept.
            return WriteErrorLog(strPathName, ExceptionDetail(Error));
        }

        /// <summary>
        /// This method will accept SQLException and decode all the SQLException properties
        /// </summary>
        public static Boolean Log(SqlException Error, LogType Type)
        {
            String strPathName = GetLogFilePath(Type);
            return WriteErrorLog(strPathName, ParseSqlError(Error));
        }

        /// <summary>
        /// This method will accept DbEntityValidationException and decode all the validation errors
        /// </summary>
        public static Boolean Log(DbEntityValidationException Error, LogType Type)
        {
            String strPathName = GetLogFilePath(Type);
            return WriteErrorLog(strPathName, ParseDbEntitySqlError(Error));
        }

        /// <summary>
        /// Builds a plain-text block; when IsJsonLog is set it becomes the message of one JSON entry,
        /// so the day's file can still be read back by the JSON upload.
        /// </summary>
        private static String ParseDbEntitySqlError(DbEntityValidationException ex)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DbEntityValidationResult result in ex.EntityValidationErrors)
            {
                sb.AppendLine(string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors:", result.Entry.Entity.GetType().Name, result.Entry.State));
                Console.WriteLine();
                foreach (DbValidationError error in result.ValidationErrors)
                {
                    sb.AppendLine(string.Format("- Property: \"{0}\", Error: \"{1}\"", error.PropertyName, error.ErrorMessage));
                }
            }
            sb.AppendLine("  Time\t\t: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
            return IsJsonLog ? jsonLog.bindData(sb.ToString(), null) : sb.ToString();
        }

        /// <summary>
        /// The writer, flag and path are static and shared by all callers of WriteErrorLog, which
        /// take turns through writeLock.
        /// </summary>
        private static StreamWriter sw = null;
        private static String strLogFilePath = string.Empty;
        private static bool bReturn = false;
        private static readonly object writeLock = new object();
        private static Boolean WriteErrorLog(String strPathName, String Error)
        {
            // A second write waits for the one in progress, so no entry is dropped.
            lock (writeLock)
            {
                if (!bReturn)
                {
                    bReturn = true;
                    try
                    {
                        // The file is opened or created in append mode on each call and closed
                        // after one entry. An empty path from GetLogFilePath makes the constructor
                        // throw, which lands in the catch and returns false.
                        sw = new StreamWriter(strPathName, true);
                        sw.WriteLine(Error);
                        // The comma line after each JSON entry is what SendErrorLog relies on when
                        // it wraps the whole file in brackets.
                        sw.WriteLine(IsJsonLog? ",":"^^-------------------------------------------------------------------^^");
                        sw.Flush();
                        sw.Close();
                    }
                    catch (Exception ex)
                    {
                        bReturn = false;
                        return false;
                    }
                    finally
                    {
                        bReturn = false;
                    }
                }
            }
            // Returns false only when the entry did not reach the file.
            return true;
        }

        public static String ExceptionDetail(Exception ex)
        {
            if (ex is SqlException) return ParseSqlError((SqlException)ex);

            if (IsJsonLog) return jsonLog.bindData(ex);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("  Source\t    : " + ex.Source.Trim());
            sb.AppendLine("  Method\t    : " + ex.TargetSite.Name);
            sb.AppendLine("  Time\t\t: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
            sb.AppendLine("  Computer\t: " + Dns.GetHostName());
            sb.AppendLine("  Error\t    : " + ex.Message.Trim());
            sb.AppendLine("  Stack Trace: " + ex.StackTrace.Trim());

            return sb.ToString();
        }

        public static String ParseSqlError(SqlException ex)
        {
            if (IsJsonLog) return jsonLog.bindData(ex);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("  Source     :" + ex.Source);
            sb.AppendLine("  Number     :" + ex.Number.ToString());
            sb.AppendLine("  Message    :" + ex.Message);
            sb.AppendLine("  Class      :" + ex.Class.ToString());
            sb.AppendLine("  Procedure  :" + ex.Procedure.ToString());
            sb.AppendLine("  Line Number:" + ex.LineNumber.ToString());
            sb.AppendLine("  Server     :" + ex.Server.ToString());
            sb.AppendLine("  Stack Trace: " + ex.StackTrace.Trim());
            sb.AppendLine("  Time\t\t: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
            return sb.ToString();
        }

        /// <summary>
        /// File name joins two-digit day, two-digit month and year, e.g. 5 Nov 2023 gives
        /// "ErroLog_05112023.txt"; prevDt lets the uploader build the previous day's name.
        /// </summary>
        internal static string GetLogFilePath(LogType Type,DateTime? prevDt=null)
        {
            try
            {
                DateTime currentDt = DateTime.Now;
                // A given date replaces today only for the file name, e.g. SendErrorLog passes now
                // minus one day.
                if (prevDt != null && prevDt.HasValue) currentDt= prevDt.Value;
                String strPath = baseDir + '\\' +"Log_"+ currentDt.ToString("ddMMyyyy", CultureInfo.InvariantCulture) + ".txt";
                switch (Type)
                {
                    case LogType.Error:
                        strPath = baseDir + '\\' + "ErroLog_" + currentDt.ToString("ddMMyyyy", CultureInfo.InvariantCulture) + ".txt";
                        break;
                    case LogType.SqlError:
                        strPath = baseDir + '\\' +"SqlErrorLog_"+ currentDt.ToString("ddMMyyyy", CultureInfo.InvariantCulture) + ".txt";
                        break;
                }
                // An existing file is returned at once; otherwise the folder and an empty file are
                // created first, so SendErrorLog finds yesterday's file present even on a day
                // nothing was logged.
                if (File.Exists(strPath))
                    return strPath;

                // check folder is present or not
                if (!CheckDirectory(strPath))
                    return String.Empty;

                // if file does not exist create it
                FileStream objFilestream = new FileStream(strPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                objFilestream.Close();
                return strPath;
            }
            catch (Exception ex)
            {
                // Any failure while building or creating the path returns an empty string instead
                // of throwing, and callers go on with that empty path.
                return String.Empty;
            }
        }

        /// <summary>
        /// Check Directory and file and if not then create it on desired path
        /// </summary>
        internal static Boolean CheckDirectory(String strLogPath)
        {
            try
            {
                // The folder is everything before the last backslash; a path without one makes
                // Substring throw, which returns false.
                int iIndex = strLogPath.Trim().LastIndexOf("\\");
                String strFolder = strLogPath.Trim().Substring(0, iIndex);
                if (!Directory.Exists(strFolder))
                    Directory.CreateDirectory(strFolder);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

       public static bool SendErrorEmail(string Errorlog, string Filepath)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                Log(ex, LogType.Error);
                return false;
            }
        }
       public static string ToStackFrame(this string val)
       {
            // Frame 1 is the method that called ToStackFrame; file name and line come only when
            // debug symbols are available, otherwise null and 0.
            StackFrame frame = new StackFrame(1, true);
            if (IsJsonLog) return jsonLog.bindData(val,frame);

            string sourceName = String.Empty;
            if(frame.GetFileName()!=null) sourceName = frame.GetFileName();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("  Source     :" + sourceName);
            sb.AppendLine("  Message    :" + val);
            sb.AppendLine("  Line Number:" + Convert.ToString(frame.GetFileLineNumber()));
            sb.AppendLine("  Time\t\t:" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
            return sb.ToString();
       }
    }
    /// <summary>
    /// Serialized with default Newtonsoft settings, so the JSON keys are the snake_case property
    /// names as written, and read back from the log file under the same names.
    /// </summary>
    public class LogModel
    {
        public LogModel()
        {

        }
        public LogModel(Exception ex)
        {
            // These constructors clear and fill the instance as bindData does, but discard the
            // returned JSON.
            clearData();
            bindData(ex);
        }
        public LogModel(string message, StackFrame stackFrame)
        {
            clearData();
            bindData(message, stackFrame);
        }
        void clearData()
        {
            store_code = string.Empty;
            client_code = string.Empty;
            source = string.Empty;
            message = string.Empty;
            method = string.Empty;
            class_name = string.Empty;
            line_number = string.Empty;
            // JSON entries carry a year-first time, unlike the dd/MM/yyyy text in plain entries.
            time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            error_code = string.Empty;
            procedure = string.Empty;
            server = string.Empty;
            stack_trace = string.Empty; 
            priority = string.Empty;
            // Starting at 1 lets processLogModel add one per repeat, e.g. three entries with the
            // same message end as one with count 3.
            reccurence_count = 1;
        }
        internal string bindData(Exception ex)
        {
            // Clearing first also resets priority, so a "high" left by an earlier SqlException on
            // the same thread's instance does not carry over.
            clearData();
            // SQL details are copied before the common fields; a SqlException keeps priority
            // "high", every other exception gets "medium".
            if (ex is SqlException)
            {
                SqlException sqlEx = (SqlException)ex;
                this.error_code = sqlEx.Number.ToString();
                this.class_name = sqlEx.Class.ToString();
                this.procedure = sqlEx.Procedure.ToString();
                this.line_number = sqlEx.LineNumber.ToString();
                this.server = sqlEx.Server.ToString();
                this.priority = "high";
            }
            this.source = ex.Source;
            this.message = ex.Message;
            // An exception that was never thrown has no stack trace and gets an empty one.
            this.stack_trace = (ex.StackTrace ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(this.priority)) this.priority = "medium";
            return this.ToSerialize();
        }
        public string bindData(string message, StackFrame stackFrame)
        {
            clearData();
            // Plain messages leave priority and the SQL fields empty.
            this.message = message;
            if (stackFrame != null)
            {
                this.source = stackFrame.GetFileName() != null ? stackFrame.GetFileName() : string.Empty;
                // MethodBase's ToString gives the signature with return and parameter types, not
                // just the name.
                this.method = stackFrame.GetMethod() != null ? Convert.ToString(stackFrame.GetMethod()) : string.Empty;
                this.line_number = Convert.ToString(stackFrame.GetFileLineNumber());
            }
            return this.ToSerialize();
        }
        public string store_code { get; set; }
        public string client_code { get; set; }
        public string source { get; set; }
        public string message { get; set; }
        public string method { get; set; }
        public string class_name { get; set; }
        public string line_number { get; set; }
        public string time { get; set; }
        //sql exception handling
        public string error_code { get; set; }
        public string procedure { get; set; }
        public string server { get; set; }
        public string stack_trace { get; set; }
        public string priority { get; set; }
        public int? reccurence_count { get; set; }
    }
    public class SendErrorLog
    {
        /// <summary>
        /// Set once by the constructor; GetJsonObject reads it, and GetListByPath uses its own path
        /// instead.
        /// </summary>
        public FileInfo lastDayFile;
        public SendErrorLog(string FilePath="")
        {
            // With no path, the previous day's error file is used. GetLogFilePath creates it if
            // missing, so the check below passes with an empty file and GetJsonObject then returns
            // an empty list. An empty path from a failed GetLogFilePath makes FileInfo throw.
            if (string.IsNullOrEmpty(FilePath))
            {
                FilePath = Logger.GetLogFilePath(LogType.Error,DateTime.Now.AddDays(-1));
            }
            lastDayFile = new FileInfo(FilePath);
            if(!lastDayFile.Exists)
            {
                // Reached for an explicit path that does not exist.
                throw new Exception("Error File Not found");
            }
        }
        public List<LogModel> GetJsonObject(string store_code,string client_code)
        {
            // Wrapping the comma-separated entries in brackets turns the file into one JSON array
            // of LogModel.
            string jsonString = "["+File.ReadAllText(lastDayFile.FullName)+"]";
            return this.processLogModel(JsonConvert.DeserializeObject<List<LogModel>>(jsonString),store_code,client_code);
        }
        public List<LogModel> GetListByPath(FileInfo path, string store_code, string client_code)
        {
            string jsonString = "[" + File.ReadAllText(path.FullName) + "]";
            return this.processLogModel(JsonConvert.DeserializeObject<List<LogModel>>(jsonString), store_code, client_code);
        }
        List<LogModel> processLogModel(List<LogModel> allLog,string store_code, string client_code)
        {
            List<LogModel> newList = new List<LogModel>();
            // Entries are compared by exact message text. The first of each keeps its fields and
            // time and gets the store and client codes, while later ones only raise its count;
            // e.g. messages A, B, A give A with count 2 and B with count 1.
            foreach (LogModel log in allLog)
            {
                LogModel errMatchLog = newList.Where(t => t.message == log.message).FirstOrDefault();
                if (errMatchLog!=null)
                {
                    // A count missing from the file is taken as 0 before adding one.
                    errMatchLog.reccurence_count = errMatchLog.reccurence_count.GetValueOrDefault() + 1;
                    continue;
                }
                log.store_code = store_code;
                log.client_code = client_code;
                newList.Add(log);
            }
            return newList;
        }
        /// <summary>
        /// Makes two blocking posts: a JSON-RPC login to session/authenticate with database, user
        /// and password, then, only if the reply carries cache hashes, a create call on the
        /// store.error.log model at dataset/call_kw with the log list as args. Returns true only
        /// when that second post succeeds; a refused login or a failed post gives false, while
        /// network errors throw to the caller.
        /// </summary>
        public bool SendErrorLogToApi(SendErrorModel sendInfo)
        {
            bool result = false;
            LoginApiRequest loginRequest = new LoginApiRequest();
            loginRequest.@params.db = sendInfo.DbName;
            loginRequest.@params.login = sendInfo.ApiUserName;
            loginRequest.@params.password = sendInfo.ApiPassword;
            // BaseAddress is joined by plain concatenation, so it must end with a slash, e.g. a
            // base ending in /web/ gives /web/session/authenticate.
            var request = new HttpRequestMessage(HttpMethod.Post, sendInfo.BaseAddress + "session/authenticate");
            request.Content = new StringContent(loginRequest.ToSerialize(), Encoding.UTF8, "application/json");
            using HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(sendInfo.BaseAddress + "session/authenticate");

            using HttpResponseMessage response = client.SendAsync(request).Result;
            AuthResponse authRes = null;
            if (response.IsSuccessStatusCode)
            {
                string res = response.Content.ReadAsStringAsync().Result;
                authRes = JsonConvert.DeserializeObject<AuthResponse>(res);
            }
            // A refused login can come back with a success status, an error and no result.
            if (authRes?.result?.cache_hashes != null)
            {
                 var req = new ErrorRequsetModel();

                 req.@params.args = sendInfo.LogList;
                 var requestContent = new StringContent(req.ToSerialize(), Encoding.UTF8, "application/json");
                 requestContent.Headers.TryAddWithoutValidation("Access-Control-Allow-Origin", "*");
                 // The session_id header carries the load_menus hash from the login reply; the
                 // other hashes are not read.
                 requestContent.Headers.Add("session_id", authRes.result.cache_hashes.load_menus);

                 using HttpResponseMessage secondReponse = client.PostAsync(sendInfo.BaseAddress + "dataset/call_kw", requestContent).Result;
                 if (secondReponse.IsSuccessStatusCode)
                 {
                     result = true;
                 }
            }

            return result;
        }
    }
    /// <summary>
    /// The jsonrpc and method envelope shared by both request bodies and the login reply.
    /// </summary>
    public class CommonErrorModel
    {
        public string jsonrpc { get; set; }
        public string method { get; set; }
    }
    /// <summary>
    /// Connection details and the entries for one upload; LogList becomes the args of the create
    /// call.
    /// </summary>
    public class SendErrorModel
    {
        public string ApiUserName { get; set; }
        public string ApiPassword { get; set; }
        public string DbName { get; set; }
        public string BaseAddress { get; set; }
        public List<LogModel> LogList { get; set; }
    }
    /// <summary>
    /// Serializes as jsonrpc "2.0", method "call", and params holding context, db, login and
    /// password.
    /// </summary>
    public class LoginApiRequest: CommonErrorModel
    {
        public LoginApiRequest()
        {
            @params = new LoginParam();
            jsonrpc = "2.0";
            method = "call";
            @params.context = new CommonContext();
        }
        public LoginParam @params { get; set; }

    }

    public class LoginParam
    {
        public Object context { get; set; }
        public String db { get; set; }
        public String login { get; set; }
        public String password { get; set; }
    }

    
    
    public class CacheHashes
    {
        public String load_menus { get; set; }
        public String qweb { get; set; }
        public String translations { get; set; }
    }

    public class SessionId
    {
        public CacheHashes cache_hashes { get; set; }
    }

    /// <summary>
    /// result stays null when the reply has no result member, which SendErrorLogToApi treats as a
    /// failed login.
    /// </summary>
    public class AuthResponse : CommonErrorModel
    {
        public AuthResponse()
        {
            jsonrpc = "2.0";
        }
        public SessionId result { get; set; }
    }

    public class ErrorRequsetModel: CommonErrorModel
    {
        public ErrorRequsetModel()
        {
            @params = new ErrorReqDetails();
            jsonrpc = "2.0";
            method = "call";
        }
        public ErrorReqDetails @params { get; set; }
    }

    /// <summary>
    /// Sent as the params of the second call: model store.error.log, method create, the log entries
    /// as args and a CommonContext as kwargs.
    /// </summary>
    public class ErrorReqDetails
    {
        public ErrorReqDetails()
        {
            method = "create";
            model = "store.error.log";
            kwargs = new CommonContext();
        }
        public String model { get; set; }
        public String method { get; set; }
        public List<LogModel> args { get; set; }
        public Object kwargs { get; set; }
    }
    #endregion
}
