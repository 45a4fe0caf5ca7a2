/*
 * Checks ReadConnectionString against a SQL Server endpoint on TDS_PORT, and the POS sync
 * repository that reads pending rows through that connection. ConnectionFile writes an encrypted
 * connection file with a given password and returns a reader over it, so a right and a wrong
 * password can be compared. The sync test sets pos_item's sync_status over MySQL and points
 * SharedProperties.connectionString at the SQL Server connection. It then reads the pending rows
 * as JSON, both whole and paged, and marks rows synced.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Dapper;
using Ethics.HelperModules.DataContext;
using Ethics.HelperModules.Logging;
using Ethics.HelperModules.ReadConnection;
using Ethics.HelperModules.SyncLogic;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ethics.HelperModules.Tests
{
    /// <summary>
    /// The connection file and the POS sync repository, through the SQL Server stand-in.
    /// </summary>
    public class SqlServerTests : TempDirTests
    {
        ReadConnectionString ConnectionFile(string password)
        {
            // A fresh Guid name on each call keeps two files in one test apart.
            string file = Path.Combine(dir, Guid.NewGuid().ToString("N"));
            File.WriteAllText(file, new ReadConnectionString(file).EncryptString($"<Connection><Server><sName>127.0.0.1,{Settings.Get("TDS_PORT")}</sName>"
                + $"<uName>{Settings.Get("DB_USER")}</uName><uPassword>{password}</uPassword><uDbName>{Settings.Get("DB_NAME")}</uDbName><uPCName>TILL-1</uPCName></Server></Connection>"));
            return new ReadConnectionString(file);
        }

        [Fact]
        public void ConnectionFile_IsValidOnlyWithTheRightPassword()
        {
            var connection = ConnectionFile(Settings.Get("DB_PASSWORD"));
            // The check takes the connection string explicitly, here the one the reader built from
            // the file.
            Assert.True(connection.IsConnectionValid(connection.ConStr));

            var wrong = ConnectionFile("wrong");
            Assert.False(wrong.IsConnectionValid(wrong.ConStr));
            // A failed check is logged as an error entry carrying the server's message, the SQL
            // error number and the server address.
            var logged = new SendErrorLog(LoggingTests.LogFile("ErroLog", DateTime.Now)).GetJsonObject("S1", "C1").Single();
            Assert.Equal(($"Login failed for user '{Settings.Get("DB_USER")}'.", "18456", "127.0.0.1," + Settings.Get("TDS_PORT")), (logged.message, logged.error_code, logged.server));
            // No connection file gives an empty connection string, which is not valid either.
            var missing = new ReadConnectionString(Path.Combine(dir, "none"));
            Assert.False(missing.IsConnectionValid(missing.ConStr));
        }

        [Fact]
        public void PosSync_ReadsPagesAndMarksRows()
        {
            using (var con = new MySqlConnection(Settings.MySqlConnectionString))
                con.Execute("UPDATE pos_item SET sync_status = IF(id = 3, 'SYNCED', 'PENDING')");
            SharedProperties.connectionString = ConnectionFile(Settings.Get("DB_PASSWORD")).ConStr;
            // PageSize takes effect only once IsPagingEnable is true.
            var config = new SyncSqlConfiguration { SyncId = 1, POS_SPName = "pos_sync_items", JsonAliasName = "Items", PageSize = 10 };

            // The repository keeps this same config object, so later changes to config apply to
            // the next call.
            using (var repo = new SyncSqlDataClientRepository { syncConfig = config, spName = config.POS_SPName })
            {
                var pending = repo.GetPOSSyncData("PENDING");
                Assert.Equal(4, pending.RecordCount);
                // Data is a JSON string with the rows under JsonAliasName, here Items, in id
                // order.
                var items = JObject.Parse((string)pending.Data)["Items"];
                Assert.Equal(new[] { 1, 2, 4, 5 }, items.Select(i => (int)i["id"]));
                // Prices come back as text with two decimals, such as 210.50.
                Assert.Equal(("Coffee 100g", "210.50"), ((string)items[1]["name"], (string)items[1]["price"]));
                Assert.Equal(3, repo.GetCPOSSyncData(1).RecordCount);
                Assert.Equal(2, repo.GetCPOSSyncData("S002").RecordCount);

                config.IsPagingEnable = true;
                config.PageSize = 3;
                var page = repo.GetPOSSyncData("PENDING");
                // RecordCount stays at the total of 4 while a page holds 3, and TotalPages is 4 /
                // 3 rounded up, which is 2.
                Assert.Equal((4, 3, 2), (page.RecordCount, JObject.Parse((string)page.Data)["Items"].Count(), page.TotalPages));
                config.IsPagingEnable = false;

                // Ids go in as one comma-separated string, and marking 1 and 2 leaves 4 and 5
                // pending.
                Assert.True(repo.UpdateSyncFlag("SYNCED", "1,2"));
                Assert.Equal(new[] { 4, 5 }, JObject.Parse((string)repo.GetPOSSyncData("PENDING").Data)["Items"].Select(i => (int)i["id"]));

                repo.spName = "no_such_procedure";
                // A missing procedure surfaces as a SqlException that names it in Procedure.
                var error = Assert.Throws<SqlException>(() => repo.GetPOSSyncData("PENDING"));
                Assert.Equal(($"PROCEDURE {Settings.Get("DB_NAME")}.no_such_procedure does not exist", "no_such_procedure"), (error.Message, error.Procedure));
            }
        }
    }
}
