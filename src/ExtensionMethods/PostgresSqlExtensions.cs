/*
 * Quotes a table name into the public schema; for example, Users becomes public."Users". Null or
 * empty input gives an empty string.
 */
namespace Ethics.HelperModules.ExtensionMethods
{
    public static class PostgresSqlExtensions
    {
        public static string ToFormatPostresTableName(this string val)
        {
            if (!string.IsNullOrEmpty(val)) return "public.\"" + val + "\"" ?? "";
            else
                return string.Empty;
        }
    }
}
