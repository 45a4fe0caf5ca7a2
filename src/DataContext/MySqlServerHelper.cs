/*
 * Abstract base that runs MySQL commands through one lazily opened connection and one reused
 * command object per instance. Each Db method sets the command text and type, replaces the
 * parameters via AddParameter, and then fills a DataTable or DataSet, returns a reader, or
 * executes a non-query or scalar. A transaction comes either from the SetTransaction property
 * (Begin, then Commit or RollBack) or from the SetTransactionOn flag. With the flag,
 * UpdateTransaction commits after success and rolls back after failure. Every call reuses the same
 * command, connection and result fields, so calls on one instance must run one at a time. Dispose
 * releases all of them.
 */
using Ethics.HelperModules.ExtensionMethods;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Ethics.HelperModules.DataContext
{
    /// <summary>
    /// Abstract, so it is used by deriving and calling the protected Db methods; only spName, the
    /// constructor and Dispose are public.
    /// </summary>
    public abstract class MySqlServerHelper : IDisposable
    {
        /// <summary>
        /// Transaction begun by GetTransaction. UpdateTransaction clears this field after every
        /// executing call, while the command keeps its own reference in sqlcmd.Transaction.
        /// </summary>
        private MySqlTransaction transDb;
        private MySqlConnection _con = null;

        /// <summary>
        /// The Db methods here do not read it; each takes its command text as an argument.
        /// </summary>
        public string spName = string.Empty;

        private MySqlParameter param = null;
        private MySqlDataAdapter da = null;
        private DataSet ds = null;
        private DataTable dt = null;
        /// <summary>
        /// Connection string this instance actually uses, chosen once in the constructor.
        /// </summary>
        private string _conStr = string.Empty;

        public MySqlServerHelper(string _spName, string constr = "")
        {
            spName = _spName;

            // The shared connection string must be set even when constr is given; otherwise
            // construction fails.
            if (String.IsNullOrEmpty(SharedProperties.connectionString))
            {
                throw new Exception("Connection string not found");
            }

            // Example: constr = "" uses SharedProperties.connectionString, while any non-empty
            // constr overrides it for this instance only.
            if (string.IsNullOrEmpty(constr)) _conStr = SharedProperties.connectionString;
            else
                _conStr = constr;
        }

        /// <summary>
        /// Creates the connection on first use and reopens it only when its state is Closed, so
        /// every access returns the same object.
        /// </summary>
        private MySqlConnection GetConnection
        {
            get
            {
                if (string.IsNullOrEmpty(_conStr)) throw new Exception("Connection string not found");

                if (_con == null) _con = new MySqlConnection(_conStr);

                if (_con.State == System.Data.ConnectionState.Closed)
                    _con.Open();

                return _con;
            }
        }

        private MySqlCommand _cmd = null;

        /// <summary>
        /// The single command reused by every call. Building it reads GetConnection, so the
        /// connection is open before any transaction is begun on it. The CommandType set here is
        /// overwritten by each Db method.
        /// </summary>
        private MySqlCommand sqlcmd
        {
            get
            {
                if (_cmd == null)
                    _cmd = new MySqlCommand
                    {
                        CommandType = CommandType.StoredProcedure,
                        Connection = GetConnection
                    };

                return _cmd;
            }
        }

        /// <summary>
        /// Begins a transaction on _con only when none is pending. It needs _con to exist already,
        /// which holds because each caller reads sqlcmd first.
        /// </summary>
        private MySqlTransaction GetTransaction
        {
            get
            {
                if (transDb == null)
                    transDb = _con.BeginTransaction();

                return transDb;
            }
        }
        /// <summary>
        /// Write-only switch for manual transactions. Begin attaches a transaction to the command
        /// so that later Db calls run inside it. Commit and RollBack act on the command's
        /// transaction through UpdateTransaction, which then clears transDb.
        /// </summary>
        protected Transaction SetTransaction
        {
            set
            {
                switch (value)
                {
                    case Transaction.Begin:
                        // The left side, sqlcmd, is evaluated first, which creates and opens the
                        // connection before GetTransaction calls BeginTransaction on it.
                        sqlcmd.Transaction = GetTransaction;
                        break;

                    case Transaction.RollBack:
                        UpdateTransaction(true, true);

                        break;

                    case Transaction.Commit:
                        UpdateTransaction(true, false);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Synchronous single-result query. Fill loads the first result set into a fresh DataTable,
        /// which is also kept in the dt field, and leaves the already open connection open.
        /// </summary>
        protected DataTable DbDataTable(string commandText, List<MySqlParameter> param, CommandType cmd = CommandType.StoredProcedure)
        {
            try
            {
                sqlcmd.CommandText = commandText;
                sqlcmd.CommandType = cmd;
                AddParameter(param);

                da = new MySqlDataAdapter(sqlcmd);

                dt = new DataTable();
                da.Fill(dt);
                return dt;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the same steps as DbDataTable on a thread-pool thread and hands the result back
        /// through the shared dt field, so an overlapping call on the same instance could replace
        /// it. A null or empty tableName names the table Table1.
        /// </summary>
        protected async Task<DataTable> DbDataTableAsync(string commandText, List<MySqlParameter> param, string tableName, CommandType cmd = CommandType.StoredProcedure)
        {
            try
            {
                await Task.Run(() =>
                {
                    sqlcmd.CommandText = commandText;
                    sqlcmd.CommandType = cmd;
                    AddParameter(param);

                    da = new MySqlDataAdapter(sqlcmd);

                    dt = new DataTable(string.IsNullOrEmpty(tableName) ? "Table1" : tableName);
                    da.Fill(dt);
                });

                return dt;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Filling a DataSet adds one table per result set returned, so a procedure with several
        /// SELECTs yields several tables. Setting parameters before the command text does no harm,
        /// because nothing runs until Fill.
        /// </summary>
        protected virtual async Task<DataSet> DbDataSetAsync(string commandText, List<MySqlParameter> param, System.Data.CommandType cmd = System.Data.CommandType.StoredProcedure)
        {
            try
            {
                await Task.Run(() =>
                {
                    AddParameter(param);

                    sqlcmd.CommandText = commandText;
                    sqlcmd.CommandType = cmd;
                    da = new MySqlDataAdapter(sqlcmd);

                    ds = new DataSet();
                    da.Fill(ds);
                });

                return ds;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Synchronous counterpart of DbDataSetAsync; it also keeps the result in the ds field.
        /// </summary>
        protected virtual DataSet DbDataSet(string commandText, List<MySqlParameter> param, System.Data.CommandType cmd = System.Data.CommandType.StoredProcedure)
        {
            try
            {
                AddParameter(param);

                sqlcmd.CommandText = commandText;
                sqlcmd.CommandType = cmd;

                da = new MySqlDataAdapter(sqlcmd);

                ds = new DataSet();
                da.Fill(ds);

                return ds;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns an open reader on the shared command and connection. The caller owns the reader
        /// and must close it before this instance runs another command, since a connection allows
        /// only one open reader at a time.
        /// </summary>
        protected virtual MySqlDataReader DbSqlReader(string commandText, List<MySqlParameter> param, System.Data.CommandType cmd = System.Data.CommandType.StoredProcedure)
        {
            try
            {

                AddParameter(param);

                sqlcmd.CommandText = commandText;
                sqlcmd.CommandType = cmd;

                return sqlcmd.ExecuteReader();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw ex;


            }

        }

        /// <summary>
        /// Async non-query returning the affected row count. With SetTransactionOn, the statement
        /// runs in a transaction that this call commits or rolls back itself. Without it, a
        /// transaction attached earlier through SetTransaction stays on the command untouched,
        /// though transDb is still cleared.
        /// </summary>
        protected virtual async Task<int> DbExecuteNonQueryAsync(string commandText, List<MySqlParameter> param, bool SetTransactionOn = false, System.Data.CommandType cmd = System.Data.CommandType.StoredProcedure)
        {
            try
            {
                sqlcmd.CommandText = commandText;
                sqlcmd.CommandType = cmd;
                AddParameter(param);

                if (SetTransactionOn) sqlcmd.Transaction = GetTransaction;


                return await sqlcmd.ExecuteNonQueryAsync();
            }
            catch (Exception)
            {
                // A failed statement rolls its transaction back, so finally commits nothing.
                UpdateTransaction(SetTransactionOn, true);
                SetTransactionOn = false;
                throw;
            }
            finally
            {
                // With SetTransactionOn the transaction of a statement that succeeded is committed;
                // either way it is then cleared.
                UpdateTransaction(SetTransactionOn);
            }
        }

        /// <summary>
        /// Clearing first keeps parameters from an earlier call off this one. A null or empty list
        /// leaves the command with no parameters.
        /// </summary>
        private void AddParameter(List<MySqlParameter> param)
        {
            sqlcmd.Parameters.Clear();

            if (param != null && param.Count > 0)
            {
                sqlcmd.Parameters.AddRange(param.ToArray());
            }
        }

        /// <summary>
        /// Synchronous version of DbExecuteNonQueryAsync with the same transaction handling.
        /// </summary>
        protected virtual int DbExecuteNonQuery(string commandText, List<MySqlParameter> param, bool SetTransactionOn = false, System.Data.CommandType cmd = System.Data.CommandType.StoredProcedure)
        {
            try
            {
                sqlcmd.CommandText = commandText;
                sqlcmd.CommandType = cmd;
                AddParameter(param);

                if (SetTransactionOn) sqlcmd.Transaction = GetTransaction;


                return sqlcmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // A failed statement rolls its transaction back, so finally commits nothing.
                UpdateTransaction(SetTransactionOn, true);
                SetTransactionOn = false;
                throw;
            }
            finally
            {
                UpdateTransaction(SetTransactionOn);
            }
        }

        /// <summary>
        /// Returns the first column of the first row as an untyped object, null when there are no
        /// rows, or DBNull.Value for a NULL value. Transaction handling matches DbExecuteNonQuery.
        /// </summary>
        protected virtual object DbExecuteScalar(string commandText, List<MySqlParameter> param, bool SetTransactionOn = false, System.Data.CommandType cmd = System.Data.CommandType.StoredProcedure)
        {
            try
            {
                sqlcmd.CommandText = commandText;
                sqlcmd.CommandType = cmd;
                AddParameter(param);

                if (SetTransactionOn)
                {
                    sqlcmd.Transaction = GetTransaction;
                }

                return sqlcmd.ExecuteScalar();
            }
            catch (Exception)
            {
                // A failed statement rolls its transaction back, so finally commits nothing.
                UpdateTransaction(SetTransactionOn, true);
                SetTransactionOn = false;
                throw;
            }
            finally
            {
                UpdateTransaction(SetTransactionOn);

            }
        }

        /// <summary>
        /// Typed scalar for value types only. A value ChangeType cannot convert, such as a
        /// non-numeric string for T = int, throws inside the try, so the catch rolls the
        /// transaction back.
        /// </summary>
        protected virtual T DbExecuteScalar<T>(string commandText, List<MySqlParameter> param, bool SetTransactionOn = false, CommandType cmd = CommandType.StoredProcedure) where T : struct
        {
            try
            {
                T? returnObj = null;
                sqlcmd.CommandText = commandText;
                sqlcmd.CommandType = cmd;
                AddParameter(param);

                if (SetTransactionOn)
                {
                    sqlcmd.Transaction = GetTransaction;
                }

                object scalar = sqlcmd.ExecuteScalar();
                // A value of another type (e.g. long for T = int) is converted; DBNull or null
                // gives default(T).
                returnObj = (scalar == null || scalar == DBNull.Value) ? (T?)null : (T)Convert.ChangeType(scalar, typeof(T));

                return returnObj.GetValueOrDefault();

            }
            catch (Exception)
            {
                // A failed statement rolls its transaction back, so finally commits nothing.
                UpdateTransaction(SetTransactionOn, true);
                SetTransactionOn = false;
                throw;
            }
            finally
            {
                UpdateTransaction(SetTransactionOn);

            }
        }
        /// <summary>
        /// Async form of DbExecuteScalar&lt;T&gt;; only the execution is awaited, and every other
        /// step matches.
        /// </summary>
        protected virtual async Task<T> DbExecuteScalarAsync<T>(string commandText, List<MySqlParameter> param, bool SetTransactionOn = false, CommandType cmd = CommandType.StoredProcedure) where T : struct
        {
            try
            {
                sqlcmd.CommandText = commandText;
                sqlcmd.CommandType = cmd;
                AddParameter(param);

                if (SetTransactionOn) sqlcmd.Transaction = GetTransaction;

                var scalar = await sqlcmd.ExecuteScalarAsync();
                // Converted as in the synchronous version.
                T? returnObj = (scalar == null || scalar == DBNull.Value) ? (T?)null : (T)Convert.ChangeType(scalar, typeof(T));

                return returnObj.GetValueOrDefault();
            }
            catch (Exception)
            {
                // A failed statement rolls its transaction back, so finally commits nothing.
                UpdateTransaction(SetTransactionOn, true);
                SetTransactionOn = false;
                throw;
            }
            finally { UpdateTransaction(SetTransactionOn); }
        }


        /// <summary>
        /// Commits or rolls back whatever transaction is on the command, not transDb, and then
        /// always clears transDb. Example: (true, false) commits, (true, true) rolls back, and
        /// (false, either) only clears.
        /// </summary>
        private void UpdateTransaction(bool SetTransactionOn, bool IsError = false)
        {
            if (SetTransactionOn && !IsError) sqlcmd.Transaction.Commit();
            else if (SetTransactionOn & IsError) sqlcmd.Transaction.Rollback();

            // Clearing lets the next GetTransaction begin a new transaction instead of reusing a
            // finished one.
            transDb = null;
            SetTransactionOn = false;
        }


        #region IDisposable Members

        /// <summary>
        /// Where  speicfied them dispose and set them to null as it's ref type
        /// </summary>
        public void Dispose()
        {

            // Releases the connection, command, transaction and adapter and drops the cached
            // results. A later Db call would build a fresh connection and command, because their
            // getters recreate null fields.
            if (_con != null)
            {
                _con.Dispose();
                _con = null;
            }


            if (_cmd != null)
            {
                _cmd.Dispose();
                _cmd = null;
            }

            if (param != null)
            {
                param = null;
            }


            // A transaction still pending here is disposed without a commit, so its work is not
            // kept.
            if (transDb != null)
            {
                transDb.Dispose();
                transDb = null;
            }

            if (da != null)
            {
                da.Dispose();
                da = null;
            }

            ds = null;
            dt = null;
        }

        #endregion
    }
}
