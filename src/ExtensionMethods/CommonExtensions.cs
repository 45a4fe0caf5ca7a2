/*
 * Static helpers on objects, strings, DataTables and Lists. They cover JSON round-trips through
 * Newtonsoft, regex checks of phone, email and GST text, LIKE wrapping, DBNull substitution,
 * reflection-based property reads, DataTable-to-object mapping and in-place list splicing. Each
 * method stands alone; the three validators share only the patterns held in CommonRegex.
 */
using Ethics.HelperModules.CommonClass;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Ethics.HelperModules.ExtensionMethods
{
    public static class CommonRegex
    {
        /// <summary>
        /// The phone pattern is not anchored, so a match anywhere in the text passes: an optional
        /// plus, a digit, 8 to 12 digits, spaces or hyphens, and a final digit; e.g. "call 98765
        /// 43210 now" matches.
        /// </summary>
        public static String Phone = @"\+?\d[\d -]{8,12}\d";
        public static String Email = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";
        /// <summary>
        /// Anchored at both ends, so exactly 15 characters: two digits, five capitals, four digits,
        /// a capital, one of 1-9 or A-Z, a literal Z and one digit or capital; lowercase input
        /// fails.
        /// </summary>
        public static String GST = "^[0-9]{2}[A-Z]{5}[0-9]{4}[A-Z]{1}[1-9A-Z]{1}Z[0-9A-Z]{1}$";
    }
    public static class CommonExtensions
    {
        public static string ToSerialize(this object val)
        {
            return val != null ? JsonConvert.SerializeObject(val) : string.Empty;
        }
        public static T ToDeSerialize<T>(this string val) where T : class
        {
            return val == null ? default(T) : JsonConvert.DeserializeObject<T>(val);
        }

        public static bool IsPhoneNumber(this object number)
        {
            if (number != null) return System.Text.RegularExpressions.Regex.Match(number.ToString(), CommonRegex.Phone).Success;
            return false;
        }
        public static bool IsEmail(this object email)
        {
            if (email != null) return System.Text.RegularExpressions.Regex.Match(email.ToString(), CommonRegex.Email).Success;
            return false;
        }
        public static bool ToValidateGST(this object gst)
        {
            if (gst != null) return System.Text.RegularExpressions.Regex.Match(gst.ToString(), CommonRegex.GST).Success;
            return false;
        }
        public static string ToLike(this object str)
        {
            // For example abc becomes %abc%, the wildcard form used by SQL LIKE; null gives an
            // empty string, not %%.
            if (str!=null) return string.Format("%{0}%", str);
            return String.Empty;
        }
        public static object ToFetchOBjectValue(this object item,string propName)
        {
            // A name that matches no public instance property leaves prop null, and the next call
            // throws.
            var prop = item.GetType().GetProperty(propName);
            return prop.GetValue(item, null);
        }
        public static object ToValidateDBNull(this object val)
        {
            return val == null ? DBNull.Value : val;
        }        
        public static List<T> DataTableToList<T>(this DataTable table) where T : class, new()
        {
            try
            {
                Type type = typeof(T);
                List<T> list = new List<T>();

                foreach (var row in table.Rows.Cast<DataRow>())
                {
                    var obj = new T();
                    foreach (var pro in obj.GetType().GetProperties())
                    {
                        // Columns are matched to properties by name; properties with no column
                        // keep what new T() gave them, and extra columns are ignored.
                        if (row.Table.Columns.Contains(pro.Name))
                        {
                            PropertyInfo pi = type.GetProperty(pro.Name);
                            var val = row[pro.Name];
                            // Nullable properties convert to their underlying type, e.g. a long 5
                            // read for an int? property becomes int 5, while DBNull or null
                            // becomes null.
                            Type t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                            object safeValue = (val == null || DBNull.Value.Equals(val)) ? null : Convert.ChangeType(val, t);
                            pi.SetValue(obj, safeValue, null);
                        }
                    }
                    list.Add(obj);
                }
                return list;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Removes the taken items from source and returns them. When fewer than size items follow
        /// start, only those are taken and removed.
        /// </summary>
        public static List<T> Splice<T>(this List<T> source,int start, int size)
        {
            // Example: five items, start 3, size 4: Skip and Take yield the two items at 3 and 4,
            // the count check fails, and only those two are removed.
            List<T> newList = source.Skip(start).Take(size).ToList();
            if (source.Count >= start + size)
                source.RemoveRange(start, size);
            else
                source.RemoveRange(start, newList.Count);
            return newList;
        }
    }
}
