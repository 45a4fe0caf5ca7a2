// Stand-ins for the servers that the library calls and that can't be had here. Not the real
// servers: a SQL Server stand-in (TdsServer.cs) that hands the work to MariaDB, and the token
// API, SMS gateway and error-log collector (HttpStandIns.cs). It reads
// stubs/settings.env (or the file given as the first argument) and runs until it is stopped.
using System.Globalization;

namespace StandIns
{
    public static class Program
    {
        public static Dictionary<string, string> Settings;

        public static string Get(string key) => Settings[key];
        public static int GetInt(string key) => int.Parse(Settings[key], CultureInfo.InvariantCulture);

        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "../../../../settings.env");
            Settings = File.ReadAllLines(file).Where(l => l.Contains('=') && !l.StartsWith("#"))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));

            new TdsServer(GetInt("TDS_PORT")).Start();
            new HttpStandIns(GetInt("HTTP_PORT")).Start();
            Console.WriteLine("stand-ins ready");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
