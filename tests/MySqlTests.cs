/*
 * Drives MySqlServerHelper through ItemRepository, a subclass whose methods each map to one helper
 * call over the item table and its procedures. The tests check reads, scalars, writes and
 * transactions. The connection comes from the static SharedProperties.connectionString, which the
 * test class constructor sets before every test because one test clears it. Every name written
 * starts with an eight-character prefix unique to the test instance, so LIKE prefix + "%" counts
 * only that test's rows in the shared database. A last test passes parameters built by
 * ToDapperParameters and SyncLog.dParam to Dapper on a plain MySqlConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Ethics.HelperModules.DataContext;
using Ethics.HelperModules.ExtensionMethods;
using Ethics.HelperModules.SyncLogic;
using MySql.Data.MySqlClient;
using Xunit;

namespace Ethics.HelperModules.Tests
{
    /// <summary>
    /// A repository as a caller writes one over MySqlServerHelper.
    /// </summary>
    public class ItemRepository : MySqlServerHelper
    {
        /// <summary>
        /// The name given to the base constructor becomes spName, the procedure used by Find,
        /// FindAsync and Reader.
        /// </summary>
        public ItemRepository() : base("item_find") { }

        static List<MySqlParameter> Name(string name) => new List<MySqlParameter> { name.ToMySqlParameter("p_name") };
        static List<MySqlParameter> Item(string name, int? qty) => new List<MySqlParameter> { name.ToMySqlParameter("p_name"), qty.ToMySqlParameter("@p_qty") };

        /// <summary>
        /// This property is write-only: Begin opens a transaction that later calls on the same
        /// repository join, and Commit or RollBack ends it.
        /// </summary>
        public Transaction Transaction { set { SetTransaction = value; } }
        public DataTable Find(string name) => DbDataTable(spName, Name(name));
        public Task<DataTable> FindAsync(string name) => DbDataTableAsync(spName, Name(name), null);
        public DataSet FindAndCount(string name) => DbDataSet("item_find_and_count", Name(name));
        public Task<DataSet> FindAndCountAsync(string name) => DbDataSetAsync("item_find_and_count", Name(name));
        public MySqlDataReader Reader(string name) => DbSqlReader(spName, Name(name));
        public object Count(string name) => DbExecuteScalar("item_count", Name(name));
        public long CountOf(string name) => DbExecuteScalar<long>("item_count", Name(name));
        public Task<int> CountAsync(string name) => DbExecuteScalarAsync<int>("item_count", Name(name));
        public int CountAsInt(string name) => DbExecuteScalar<int>("item_count", Name(name));
        /// <summary>
        /// Text commands take the SQL itself in place of a procedure name, and MAX over no rows
        /// gives NULL, which comes back as 0.
        /// </summary>
        public int MaxQty(string name) => DbExecuteScalar<int>("SELECT MAX(qty) FROM item WHERE name LIKE @p_name", Name(name), false, CommandType.Text);
        // The second insert fails, after the first has been written.
        const string HalfAdd = "INSERT INTO item (name, qty) VALUES (@p_name, 1); INSERT INTO item (name, qty) VALUES (NULL, 2)";
        /// <summary>
        /// transactionOn true wraps the batch in its own transaction, so the failing second insert
        /// takes the first insert with it.
        /// </summary>
        public int AddHalf(string name) => DbExecuteNonQuery(HalfAdd, Name(name), true, CommandType.Text);
        public Task<int> AddHalfAsync(string name) => DbExecuteNonQueryAsync(HalfAdd, Name(name), true, CommandType.Text);
        public object AddHalfScalar(string name) => DbExecuteScalar(HalfAdd, Name(name), true, CommandType.Text);
        /// <summary>
        /// With transactionOn false the call opens no transaction of its own, so inside a Begin
        /// block it joins that one.
        /// </summary>
        public int Add(string name, int? qty, bool transactionOn) => DbExecuteNonQuery("item_add", Item(name, qty), transactionOn);
        public Task<int> AddAsync(string name, int? qty, bool transactionOn) => DbExecuteNonQueryAsync("item_add", Item(name, qty), transactionOn);
        public int Rename(string from, string to) => DbExecuteNonQuery("UPDATE item SET name = @to WHERE name = @from",
            new List<MySqlParameter> { from.ToMySqlParameter("from"), to.ToMySqlParameter("to") }, false, CommandType.Text);
        public void Missing() => DbExecuteNonQuery("no_such_procedure", null);
    }

    public class MySqlTests
    {
        /// <summary>
        /// Eight hex digits of a fresh Guid keep each test's rows apart from those of every other
        /// test and run.
        /// </summary>
        readonly string prefix = Guid.NewGuid().ToString("N").Substring(0, 8);

        public MySqlTests()
        {
            // xUnit builds a new instance for each test, so this restores the string that
            // Errors_SurfaceAsExceptions sets to null.
            SharedProperties.connectionString = Settings.MySqlConnectionString;
        }

        [Fact]
        public async Task Repository_ReadsAndWrites()
        {
            using (var repo = new ItemRepository())
            {
                // Each add reports one affected row, and a null qty is stored as NULL.
                Assert.Equal(1, repo.Add(prefix + "pen", 3, true));
                Assert.Equal(1, await repo.AddAsync(prefix + "ink", null, false));
                Assert.Equal(1, repo.Rename(prefix + "ink", prefix + "ink2"));

                var table = repo.Find(prefix + "%");
                // Rows come back in insert order, pen first, with the renamed ink2 in place of
                // ink.
                Assert.Equal(new object[] { prefix + "pen", prefix + "ink2" }, table.Rows.Cast<DataRow>().Select(r => r["name"]));
                Assert.Equal(DBNull.Value, table.Rows[1]["qty"]);
                var named = await repo.FindAsync(prefix + "pen");
                // The helper names the async table Table1.
                Assert.Equal(("Table1", 1), (named.TableName, named.Rows.Count));

                var set = repo.FindAndCount(prefix + "%");
                // The result set puts the matching rows in Tables[0] and a one-row total, typed
                // long, in Tables[1].
                Assert.Equal((2, 2L), (set.Tables[0].Rows.Count, (long)set.Tables[1].Rows[0]["total"]));
                Assert.Equal(2, (await repo.FindAndCountAsync(prefix + "%")).Tables.Count);

                using (var reader = repo.Reader(prefix + "pen"))
                {
                    Assert.True(reader.Read());
                    // Column 2 of item_find's rows is qty.
                    Assert.Equal(3, reader.GetInt32(2));
                    Assert.False(reader.Read());
                }
                // The untyped scalar is a long, as MySQL returns for COUNT, and the generic forms
                // convert it to long or int.
                Assert.Equal(2L, repo.Count(prefix + "%"));
                Assert.Equal(1L, repo.CountOf(prefix + "ink2"));
                // The count is zero because the row was renamed to ink2.
                Assert.Equal(0, await repo.CountAsync(prefix + "ink"));
                Assert.Equal(2, repo.CountAsInt(prefix + "%"));
                Assert.Equal(0, repo.MaxQty(prefix + "none"));
            }
        }

        [Fact]
        public async Task Transaction_RollBackDropsAndCommitKeepsWrites()
        {
            using (var repo = new ItemRepository())
            {
                // Both adds below run inside this transaction, and setting RollBack before
                // disposal discards them.
                repo.Transaction = Transaction.Begin;
                repo.Add(prefix + "a", 1, false);
                repo.Add(prefix + "b", 2, false);
                repo.Transaction = Transaction.RollBack;
            }
            using (var repo = new ItemRepository())
            {
                // A fresh repository sees none of the rolled-back rows.
                Assert.Equal(0L, repo.CountOf(prefix + "%"));
                repo.Transaction = Transaction.Begin;
                repo.Add(prefix + "a", 1, false);
                repo.Add(prefix + "b", 2, false);
                repo.Transaction = Transaction.Commit;
            }
            using (var repo = new ItemRepository())
                Assert.Equal(2L, repo.CountOf(prefix + "%"));

            // A statement that fails halfway in its own transaction keeps none of its writes.
            using (var repo = new ItemRepository())
            {
                Assert.Throws<MySqlException>(() => repo.AddHalf(prefix + "h"));
                await Assert.ThrowsAsync<MySqlException>(() => repo.AddHalfAsync(prefix + "h"));
                Assert.Throws<MySqlException>(() => repo.AddHalfScalar(prefix + "h"));
                // Three failed attempts, each rolled back, leave no row named prefix + "h".
                Assert.Equal(0L, repo.CountOf(prefix + "h"));
            }
        }

        [Fact]
        public void Errors_SurfaceAsExceptions()
        {
            using (var repo = new ItemRepository())
                Assert.StartsWith("Procedure or function 'no_such_procedure'", Assert.Throws<MySqlException>(() => repo.Missing()).Message);
            SharedProperties.connectionString = null;
            // With no connection string, the repository constructor throws.
            Assert.Equal("Connection string not found", Assert.Throws<Exception>(() => new ItemRepository()).Message);
        }

        public class DapperItem
        {
            /// <summary>
            /// ToDapperParameters names each parameter by this attribute, here p_name and p_qty for
            /// item_add.
            /// </summary>
            [SqlParameterName("p_name")]
            public string Name { get; set; }
            [SqlParameterName("p_qty")]
            public int? Qty { get; set; }
        }

        [Fact]
        public void Dapper_ReceivesBuiltParameters()
        {
            using (var con = new MySqlConnection(Settings.MySqlConnectionString))
            {
                con.Execute("item_add", new DapperItem { Name = prefix + "dap", Qty = 9 }.ToDapperParameters(), commandType: CommandType.StoredProcedure);
                Assert.Equal(9, con.QuerySingle<int>("SELECT qty FROM item WHERE name = @name", new { name = prefix + "dap" }));

                var log = new SyncLog(SyncDirection.POS_TO_CPOS) { StoreId = 77, SyncId = 5, SyncRecordCount = 12, SyncDescription = prefix };
                // dParam builds sync_log_add's parameters from the SyncLog fields plus the status
                // given.
                con.Execute("sync_log_add", log.dParam("Done"), commandType: CommandType.StoredProcedure);
                var row = con.QuerySingle("SELECT status, store_id, sync_id, record_count, direction FROM sync_log WHERE description = @d", new { d = prefix });
                // The direction is stored as the enum member's name.
                Assert.Equal(("Done", 77, 5, 12, "POS_TO_CPOS"), ((string)row.status, (int)row.store_id, (int)row.sync_id, (int)row.record_count, (string)row.direction));
            }
        }
    }
}
