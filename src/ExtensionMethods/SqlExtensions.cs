/*
 * Helpers that build SQL Server SqlParameter objects: one from a single value with an optional
 * explicit SqlDbType, and a list from a whole object through PrepareSqlParameterList. Single
 * parameters get a leading @ when their name lacks one, and a null value becomes DBNull.Value.
 */
using Ethics.HelperModules.DataContext;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
 
namespace Ethics.HelperModules.ExtensionMethods
{
    public static class SqlExtensions
    {
        /// <summary>
        /// Text = TEXT c/ varchar
        /// </summary>
        /// <param name="_datatype">Please use SqlDbType.Text for varchar</param>
        public static SqlParameter ToSqlParameter(this Object val, string parameterName, SqlDbType _datatype = SqlDbType.Text)
        {
            parameterName = parameterName.StartsWith("@") ? parameterName : string.Format("@{0}", parameterName);

            // Text acts as "no type given": SqlDbType is left unset, so the provider infers it
            // from the value, and a string, for example, becomes NVarChar. Any other type is set
            // explicitly.
            if (_datatype == SqlDbType.Text)
            {
                return new SqlParameter
                {
                    ParameterName = parameterName,
                    Value = val == null ? DBNull.Value : val


                };
            }
            else
            {
                return new SqlParameter
                {
                    SqlDbType = _datatype,
                    ParameterName = parameterName,
                    Value = val == null ? DBNull.Value : val
                };
            }


        }


        /// <summary>
        /// Convert object to SqlParameterList
        /// </summary>
        public static List<SqlParameter> ToSqlParameterList(this object val)
        {
        
                // The formatter is disposed by the using block after its list has been returned to
                // the caller.
                using (PrepareSqlParameterList sqlFormatter = new PrepareSqlParameterList())
                {
                    return sqlFormatter.GetSqlParameterFromObject(val);
                }

        }
    }
}
