/*
 * Declares an empty marker attribute with no arguments or state.
 */
using System;

namespace Ethics.HelperModules.DataContext
{
    public class IgnoreSqlParameterAttribute : Attribute
    {
        public IgnoreSqlParameterAttribute() { }
    }
}
