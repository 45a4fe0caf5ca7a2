/*
 * Loads key=value settings once, on first use, from stubs/settings.env, found by walking up from
 * the test binaries, and builds the HTTP base address and MySQL connection string from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ethics.HelperModules.Tests
{
    /// <summary>
    /// Reads stubs/settings.env, the one settings file of test.sh, the tests and the stand-ins.
    /// </summary>
    public static class Settings
    {
        /// <summary>The repository's root.</summary>
        public static readonly string Root = FindRoot();
        static readonly Dictionary<string, string> values = Load();

        static string FindRoot()
        {
            // Starts at the output folder and climbs one parent at a time until it reaches a
            // folder holding stubs/settings.env.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "settings.env"))) dir = dir.Parent;
            return dir.FullName;
        }

        static Dictionary<string, string> Load()
        {
            // Lines without = and lines starting with # are skipped, and the key ends at the first
            // =, so a value may itself contain =.
            return File.ReadAllLines(Path.Combine(Root, "stubs", "settings.env"))
                .Where(l => l.Contains('=') && !l.StartsWith("#"))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
        }

        /// <summary>
        /// An unknown key throws KeyNotFoundException.
        /// </summary>
        public static string Get(string key) => values[key];

        /// <summary>
        /// The address ends in a slash, so relative paths such as api/items append directly.
        /// </summary>
        public static string HttpBase => $"http://127.0.0.1:{Get("HTTP_PORT")}/";

        public static string MySqlConnectionString =>
            $"Server={Get("DB_HOST")};Port={Get("DB_PORT")};Database={Get("DB_NAME")};Uid={Get("DB_USER")};Pwd={Get("DB_PASSWORD")};SslMode=Disabled";
    }
}
