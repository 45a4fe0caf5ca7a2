/*
 * Gives derived data classes DbDataSet for result sets and DbExecuteNonQuery for writes. Both run
 * through one lazily created SqlCommand on one lazily opened SqlConnection per instance. Each call
 * overwrites the command's text, type and parameters, so calls on one instance must run one at a
 * time. With SetTransactionOn, a write gets its own transaction, which is committed in finally or
 * rolled back when it throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Ethics.HelperModules.DataContext
{
    /// <summary>
    /// The SQL Server sibling of MySqlServerHelper: derived classes share one connection and one
    /// command per instance.
    /// </summary>
    public abstract class SqlServerHelper : IDisposable
    {
        private SqlTransaction transDb;
        private SqlConnection _con = null;

        public string spName = string.Empty;

        private SqlDataAdapter da = null;
        private DataSet ds = null;
        private string _conStr = string.Empty;

        public SqlServerHelper(string _spName = "", string constr = "")
        {
            spName = _spName;

            // SharedProperties.connectionString must be set even when constr is given; a non-empty
            // constr then overrides it for this instance.
            if (String.IsNullOrEmpty(SharedProperties.connectionString))
            {
                throw new Exception("Connection string not found");
            }

            if (string.IsNullOrEmpty(constr)) _conStr = SharedProperties.connectionString;
            else
                _conStr = constr;
        }

        private SqlConnection GetConnection
        {
            get
            {
                if (string.IsNullOrEmpty(_conStr)) throw new Exception("Connection string not found");

                // The connection is created once and reopened whenever it is found closed, so it
                // stays open between calls until Dispose.
                if (_con == null) _con = new SqlConnection(_conStr);

                if (_con.State == System.Data.ConnectionState.Closed)
                    _con.Open();

                return _con;
            }
        }

        private SqlCommand _cmd = null;

        private SqlCommand sqlcmd
        {
            get
            {
                if (_cmd == null)
                    _cmd = new SqlCommand
                    {
                        CommandType = CommandType.StoredProcedure,
                        Connection = GetConnection
                    };

                return _cmd;
            }
        }

        private SqlTransaction GetTransaction
        {
            get
            {
                // _con is already open here because DbExecuteNonQuery reads sqlcmd first. transDb
                // stays set until UpdateTransaction clears it after the statement.
                if (transDb == null)
                    transDb = _con.BeginTransaction();

                return transDb;
            }
        }

        protected virtual DataSet DbDataSet(string commandText, List<SqlParameter> param, System.Data.CommandType cmd = System.Data.CommandType.StoredProcedure)
        {
            try
            {
                AddParameter(param);

                sqlcmd.CommandText = commandText;
                sqlcmd.CommandType = cmd;

                da = new SqlDataAdapter(sqlcmd);

                ds = new DataSet();
                // Fill adds one table per result set, named Table, Table1 and so on, and leaves
                // the already open connection open.
                da.Fill(ds);

                return ds;
            }
            catch (SqlException ex)
            {
                throw ex;
            }
        }

        private void AddParameter(List<SqlParameter> param)
        {
            // Clearing stops one call's parameters from leaking into the next. A SqlParameter can
            // sit in only one collection, so the caller's objects can't go on another command
            // until this Clear runs.
            sqlcmd.Parameters.Clear();

            if (param != null && param.Count > 0)
            {
                sqlcmd.Parameters.AddRange(param.ToArray());
            }
        }

        protected virtual int DbExecuteNonQuery(string commandText, List<SqlParameter> param, bool SetTransactionOn = false, System.Data.CommandType cmd = System.Data.CommandType.StoredProcedure)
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
                // On success this commits. After a failure the catch has already rolled back and
                // cleared the flag, so here it only resets transDb.
                UpdateTransaction(SetTransactionOn);
            }
        }

        private void UpdateTransaction(bool SetTransactionOn, bool IsError = false)
        {
            if (SetTransactionOn && !IsError) sqlcmd.Transaction.Commit();
            else if (SetTransactionOn & IsError) sqlcmd.Transaction.Rollback();

            transDb = null;
        }

        #region IDisposable Members

        /// <summary>
        /// Anything used after Dispose is rebuilt, because the getters create and open a new
        /// connection and command.
        /// </summary>
        public void Dispose()
        {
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
        }

        #endregion
    }
}
