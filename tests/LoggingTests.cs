/*
 * Covers Logger's daily JSON log files and SendErrorLog. SendErrorLog reads a log back with
 * repeated messages folded into one counted entry, tags each entry with store and client codes,
 * and uploads them. LogFile rebuilds Logger's file naming under Logger.baseDir, so the tests can
 * open, move or check a given day's file. The upload test renames today's error log to yesterday's
 * name, reads and posts it, then checks the lines the collector appended to its file. The last
 * test writes an encrypted connection file with ReadConnectionString and reads it back as a
 * connection string.
 */
using System;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ethics.HelperModules.Logging;
using Ethics.HelperModules.ReadConnection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ethics.HelperModules.Tests
{
    public class LoggingTests : TempDirTests
    {
        // The file name Logger gives a day's log of one kind.
        public static string LogFile(string kind, DateTime day)
        {
            // kind is the file prefix, such as ErroLog, Log or SqlErrorLog, and the day is written
            // ddMMyyyy, so 1 November 2026 gives ErroLog_01112026.txt.
            return Logger.baseDir + "\\" + kind + "_" + day.ToString("ddMMyyyy") + ".txt";
        }

        /// <summary>
        /// Throws and then catches, so the exception carries a real stack trace that names this
        /// method.
        /// </summary>
        static Exception Thrown(string message)
        {
            try { throw new InvalidOperationException(message); }
            catch (Exception ex) { return ex; }
        }

        [Fact]
        public void Log_WritesJsonEntriesThatReadBackFolded()
        {
            // Log reports success as true, and the same message logged twice is folded into one
            // entry with a count of 2.
            Assert.True(Logger.Log("disk full", LogType.Error));
            Logger.Log("disk full", LogType.Error);
            Logger.Log("{\"message\":\"prepared\"}", LogType.Error);
            Logger.Log(Thrown("bad input"), LogType.Error);

            // GetJsonObject returns the entries in the order their messages were first logged and
            // tags each with the store and client codes given.
            var entries = new SendErrorLog(LogFile("ErroLog", DateTime.Now)).GetJsonObject("S1", "C1");
            Assert.Equal(new[] { "disk full", "prepared", "bad input" }, entries.Select(e => e.message));
            // The message logged as ready-made JSON is read for its message field and has no
            // count, while the other two carry 2 and 1.
            Assert.Equal(new int?[] { 2, null, 1 }, entries.Select(e => e.reccurence_count));
            Assert.All(entries, e => Assert.Equal(("S1", "C1"), (e.store_code, e.client_code)));
            Assert.Equal("medium", entries[2].priority);
            Assert.Contains(nameof(Thrown), entries[2].stack_trace);

            Logger.Log("started", LogType.Normal);
            // A DbEntityValidationException goes to the SqlErrorLog file, and its entry's message
            // includes Time.
            Logger.Log(new DbEntityValidationException("invalid"), LogType.SqlError);
            Assert.Contains("\"message\":\"started\"", File.ReadAllText(LogFile("Log", DateTime.Now)));
            Assert.Contains("Time", new SendErrorLog(LogFile("SqlErrorLog", DateTime.Now)).GetJsonObject("S1", "C1").Single().message);
            // 1 November and 11 January get files of their own.
            Assert.NotEqual(Logger.GetLogFilePath(LogType.Error, new DateTime(2026, 11, 1)), Logger.GetLogFilePath(LogType.Error, new DateTime(2026, 1, 11)));

            // Two hundred concurrent writes to one file each survive as their own entry, which
            // with "started" makes 201.
            Parallel.For(0, 200, i => Logger.Log("entry " + i, LogType.Normal));
            Assert.Equal(201, new SendErrorLog(LogFile("Log", DateTime.Now)).GetJsonObject("S1", "C1").Count);

            // The constructor refuses a named file that does not exist.
            Assert.Equal("Error File Not found", Assert.Throws<Exception>(() => new SendErrorLog(Path.Combine(dir, "none.txt"))).Message);
            // The parameterless reader starts with no entries.
            Assert.Empty(new SendErrorLog().GetJsonObject("S1", "C1"));
            Assert.Contains("\"message\":\"x\"", Logger.ExceptionDetail(Thrown("x")));
            // ToStackFrame puts the calling method's name into the text it returns.
            Assert.Contains(nameof(Log_WritesJsonEntriesThatReadBackFolded), "here".ToStackFrame());
        }

        [Fact]
        public void Upload_SendsYesterdaysFoldedEntriesToTheCollector()
        {
            Logger.Log("printer offline", LogType.Error);
            Logger.Log("printer offline", LogType.Error);
            Logger.Log("drawer open", LogType.Error);
            // Moving today's file to yesterday's name lets the upload path treat it as a finished
            // day's log.
            string yesterday = LogFile("ErroLog", DateTime.Now.AddDays(-1));
            File.Move(LogFile("ErroLog", DateTime.Now), yesterday);

            var upload = new SendErrorLog();
            // Two distinct messages give two entries, the first with a count of 2.
            Assert.Equal(2, upload.GetListByPath(new FileInfo(yesterday), "S001", "C01").Count);
            string collected = Path.Combine(Settings.Root, Settings.Get("LOG_FILE"));
            // Counting the existing lines first means only the lines this upload appends are
            // checked.
            int before = File.Exists(collected) ? File.ReadAllLines(collected).Length : 0;
            var info = new SendErrorModel
            {
                ApiUserName = Settings.Get("LOG_USER"), ApiPassword = Settings.Get("LOG_PASSWORD"), DbName = Settings.Get("LOG_DB"),
                BaseAddress = Settings.HttpBase, LogList = upload.GetJsonObject("S001", "C01")
            };
            // The collector appends one JSON line per entry, holding message, count, store code
            // and client code.
            Assert.True(upload.SendErrorLogToApi(info));

            var lines = File.ReadAllLines(collected).Skip(before).Select(JObject.Parse).ToList();
            Assert.Equal(new[] { "printer offline", "drawer open" }, lines.Select(l => (string)l["message"]));
            Assert.Equal(new[] { 2, 1 }, lines.Select(l => (int)l["reccurence_count"]));
            Assert.All(lines, l => Assert.Equal(("S001", "C01"), ((string)l["store_code"], (string)l["client_code"])));

            info.ApiPassword = "wrong";
            // Wrong credentials make the upload return false, and the collector file gains nothing
            // beyond the two earlier lines.
            Assert.False(upload.SendErrorLogToApi(info));
            Assert.Equal(before + 2, File.ReadAllLines(collected).Length);
        }

        [Fact]
        public void ReadConnectionString_ReadsTheEncryptedFile()
        {
            string file = Path.Combine(dir, "con.txt");
            var reader = new ReadConnectionString(file);
            // A missing file yields an empty connection string, not an exception.
            Assert.Equal("", reader.ConStr);
            // EncryptString produces what the constructor expects to find in the file: encrypted
            // XML with sName, uName, uPassword, uDbName and uPCName under Connection/Server.
            File.WriteAllText(file, reader.EncryptString("<Connection><Server><sName>127.0.0.1,1433</sName><uName>pos</uName>"
                + "<uPassword>p@ss</uPassword><uDbName>posdb</uDbName><uPCName>TILL-1</uPCName></Server></Connection>"));

            Assert.DoesNotContain("posdb", File.ReadAllText(file));
            reader = new ReadConnectionString(file);
            // sName, uDbName, uName and uPassword fill Data Source, Initial Catalog, User ID and
            // Password, and uPCName becomes MachieName.
            Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=posdb; Persist Security Info=True;User ID=pos;Password=p@ss;", reader.ConStr);
            Assert.Equal("TILL-1", reader.MachieName);
            Assert.Equal("abc", reader.DecrytString(reader.EncryptString("abc")));
        }
    }
}
