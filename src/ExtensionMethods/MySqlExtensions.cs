/*
 * Extension methods that wrap any object as a MySqlParameter. They prefix the name with @ when it
 * lacks one and send null as DBNull.Value. The two methods build identical parameters.
 */
using Ethics.HelperModules.DataContext;
using MySql.Data.MySqlClient;
using System;
using System.Data.SqlClient;

namespace Ethics.HelperModules.ExtensionMethods
{
    public static class MySqlExtensions
    {

        public static MySqlParameter ToMySqlParameter(this Object val, string parameterName)
        {
            parameterName = parameterName.StartsWith("@") ? parameterName : string.Format("@{0}", parameterName);

            return new MySqlParameter
            {
                ParameterName = parameterName,
                Value = val == null ? DBNull.Value : val
            };
        }

        public static MySqlParameter ToMySqlDapperParameter(this Object val, string parameterName)
        {
            parameterName = parameterName.StartsWith("@") ? parameterName : string.Format("@{0}", parameterName);
            return new MySqlParameter
            {
                ParameterName = parameterName,
                Value = val == null ? DBNull.Value : val
            };
        }

    }
}
