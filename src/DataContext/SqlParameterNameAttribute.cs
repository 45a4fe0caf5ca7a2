/*
 * Attribute that gives a property's SQL parameter a different name than the property's own.
 */
using System;

namespace Ethics.HelperModules.DataContext
{
    public class SqlParameterNameAttribute : Attribute
    {
       public  string PropName { get; set; }

        public SqlParameterNameAttribute(string _propName)
        {
            PropName = _propName;
        } 
    }
}
