/*
 * Turns an object's public properties into SQL parameters: a Dapper DynamicParameters set, a list
 * of SqlParameter objects, or an inline "@name=value" string after a stored procedure name.
 * Properties marked with IgnoreSqlParameterAttribute are skipped, and a non-empty
 * SqlParameterNameAttribute name replaces the property name after the "@". The Dapper and inline
 * paths share one reflection walk, getDapperParam, whose isString flag picks the return type, and
 * getValueString renders each inline value. The SqlParameter path also sends properties marked as
 * output, setting their direction and, when they are null, a SQL type and DBNull.
 */
using Dapper;
using Ethics.HelperModules.DataContext;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Ethics.HelperModules.DataContext
{
public class PrepareDapperParameterList : IDisposable
{
    public DynamicParameters GetDapperParameterFromObject(object objModel)
    {
       // The cast holds because isString defaults to false, so getDapperParam returns a
       // DynamicParameters; a null model gives an empty set.
       return  (DynamicParameters)getDapperParam(objModel);
      
    }

    /// <summary>
    /// Returns DynamicParameters when isString is false and a List&lt;string&gt; of inline
    /// assignments when it is true, so callers must cast to match the flag they pass.
    /// </summary>
    private object getDapperParam(object objModel,bool isString =false)
    {
        DynamicParameters param = new DynamicParameters();
        List<string> listString = new List<string>();
        if (objModel != null)
        {
            Type t = objModel.GetType();
            PropertyInfo[] prop = t.GetProperties();

            var parameterProperties = prop.Where(x => !Attribute.IsDefined(x, typeof(IgnoreSqlParameterAttribute)));
            // Null-valued properties are dropped here, so neither path sends them; an empty string
            // is kept and sent.
            foreach (var pro in parameterProperties.Where(x => x.GetValue(objModel) != null).ToList())
            {

                if (pro.GetValue(objModel) != null || (pro.GetValue(objModel) != null && pro.GetValue(objModel).GetType() == typeof(string) && !string.IsNullOrEmpty((string)pro.GetValue(objModel))))
                {
                    string parameterName = string.Format("@{0}", pro.Name);
                    var nameAttributes = pro.GetCustomAttributes(typeof(SqlParameterNameAttribute), false);
                    if (nameAttributes.Length > 0)
                    {
                        // An attribute with a null or empty name falls back to the property name,
                        // which is still rendered inline when isString is set.
                        if ((nameAttributes[0] as SqlParameterNameAttribute).PropName != null && !string.IsNullOrEmpty((nameAttributes[0] as SqlParameterNameAttribute).PropName))
                        {
                            if (!isString)
                            {
                                parameterName = string.Format("@{0}", (nameAttributes[0] as SqlParameterNameAttribute).PropName);
                            }
                            else {
                                parameterName = getValueString(pro.GetValue(objModel), (nameAttributes[0] as SqlParameterNameAttribute).PropName);
                            }
                        }
                        else if (isString)
                        {
                            parameterName = getValueString(pro.GetValue(objModel), pro.Name);
                        }
                      
                    }
                    else if (isString)
                    {
                        parameterName = getValueString(pro.GetValue(objModel), pro.Name);
                    }

                    if (!isString)
                    {
                        param.Add(parameterName, pro.GetValue(objModel));
                    }
                    else {
                        listString.Add(parameterName);
                    }
                  
                }
            }

        }
        if(!isString)
        {
            return param;
        }
        else
        {
            return listString;
        }
       
    
    }


    public string  SPInlineDapperParamsFromObject(string  spName, object objModel)
    {
        // With spName "usp_Find" and a model whose properties Id = 5 and Name = "Ann" come in that
        // order, the result is "usp_Find @Id=5,@Name='Ann'"; a null model leaves the name and a
        // trailing space.
        List<string> listParams = (List<string>)getDapperParam(objModel, true);
        return string.Format("{0} {1}", spName, string.Join(",", listParams.ToArray()));
    }
    /// <summary>
    /// No resources are held; Dispose lets the class sit in a using block.
    /// </summary>
    public void Dispose()
    {
        
    }

    /// <summary>
    /// Renders one inline assignment; objValue must be non-null, which the null filter in
    /// getDapperParam ensures.
    /// </summary>
    private string getValueString(object objValue, string PropName)
    {
        string valueString;
        if (objValue.GetType() == typeof(string))
        {
            // Single quotes are doubled so the value stays one literal, e.g. O'Hara becomes
            // @Name='O''Hara'.
            valueString = string.Format("@{0}='{1}'", PropName, ((string)objValue).Replace("'", "''"));
        }
        else if (objValue is DateTime)
        {
            // Dates are quoted in ISO form and numbers use the invariant culture, so the string
            // reads the same on every machine.
            valueString = string.Format(CultureInfo.InvariantCulture, "@{0}='{1:yyyy-MM-ddTHH:mm:ss.fff}'", PropName, objValue);
        }
        else if (objValue is bool)
        {
            // Booleans are written as 1 or 0.
            valueString = string.Format("@{0}={1}", PropName, (bool)objValue ? 1 : 0);
        }
        else
        {
            // Invariant formatting writes 1.5 as 1.5 even under a culture that uses a decimal
            // comma.
            valueString = string.Format(CultureInfo.InvariantCulture, "@{0}={1}", PropName, objValue);
        }

        return valueString;
        
    }
}



public class PrepareSqlParameterList : IDisposable
{
    public List<SqlParameter> GetSqlParameterFromObject(object objModel)
    {
        // Unlike the Dapper path, nulls are not filtered up front, so an output property can pass
        // the check below with a null value.
        List<SqlParameter> sqlParam = new List<SqlParameter>();
        if (objModel != null)
        {
            Type t = objModel.GetType();
            PropertyInfo[] prop = t.GetProperties();

            var parameterProperties = prop.Where(x => !Attribute.IsDefined(x, typeof(IgnoreSqlParameterAttribute)));
            foreach (var pro in parameterProperties)
            {

                // An output property is sent even while its value is still null.
                if (pro.GetValue(objModel) != null || Attribute.IsDefined(pro, typeof(OutputSqlParameterAttribute)) || (pro.GetValue(objModel) != null && pro.GetValue(objModel).GetType() == typeof(string) && !string.IsNullOrEmpty((string)pro.GetValue(objModel))))
                {
                    string parameterName = string.Format("@{0}", pro.Name);
                    var nameAttributes = pro.GetCustomAttributes(typeof(SqlParameterNameAttribute), false);
                    if (nameAttributes.Length > 0)
                    {
                        if ((nameAttributes[0] as SqlParameterNameAttribute).PropName != null && !string.IsNullOrEmpty((nameAttributes[0] as SqlParameterNameAttribute).PropName))
                        {
                            parameterName = string.Format("@{0}", (nameAttributes[0] as SqlParameterNameAttribute).PropName);
                        }
                    }

                    SqlParameter parameter = new SqlParameter(parameterName, pro.GetValue(objModel));
                    var outputAttribute = pro.GetCustomAttributes(typeof(OutputSqlParameterAttribute), false);
                    if (outputAttribute.Length > 0)
                    {
                        // The direction is whatever the attribute's ParamDirection holds.
                        parameter.Direction = (outputAttribute[0] as OutputSqlParameterAttribute).ParamDirection;
                        if (parameter.Value == null)
                        {
                            // With no value the SQL type comes from the property's type (text as
                            // nvarchar(max)), and DBNull is sent.
                            Type valueType = Nullable.GetUnderlyingType(pro.PropertyType) ?? pro.PropertyType;
                            // A throwaway SqlParameter built from the type's default value lets
                            // ADO.NET infer the SQL type, e.g. int? yields Int; reference types
                            // get Size -1, the maximum length.
                            if (valueType.IsValueType) parameter.SqlDbType = new SqlParameter(parameterName, Activator.CreateInstance(valueType)).SqlDbType;
                            else parameter.Size = -1;
                            parameter.Value = DBNull.Value;
                        }
                    }
                      
                    // Non-output properties with null values never reach this point and are left
                    // out.
                    sqlParam.Add(parameter);
                }
            }

        }
        return sqlParam;
    }

    /// <summary>
    /// No resources are held; this only allows use in a using block.
    /// </summary>
    public void Dispose()
    {
    }
}
}
