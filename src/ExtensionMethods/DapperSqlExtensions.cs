/*
 * Hands an object to a PrepareDapperParameterList and returns either Dapper parameters built from
 * it or an inline stored-procedure call string for the given procedure name.
 */
using Ethics.HelperModules.Logging;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Security.Cryptography;
using Dapper;
using System.Data.Entity.Validation;
using Microsoft.CSharp.RuntimeBinder;
using Ethics.HelperModules.DataContext;

namespace Ethics.HelperModules.ExtensionMethods
{
    public static class DapperSqlExtensions
    {
        public static DynamicParameters ToDapperParameters(this object val)
        {
            // A new formatter is created and disposed on every call, so no formatter state carries
            // over between calls.
            using (var sqlFormatter = new PrepareDapperParameterList())
            {
                return sqlFormatter.GetDapperParameterFromObject(val);
            }
        }
        public static string ToDapperInlineStoreProcString(this object val, string spName)
        {
            using (var sqlFormatter = new PrepareDapperParameterList())
            {
                return sqlFormatter.SPInlineDapperParamsFromObject(spName, val);
            }
        }
    }
}
