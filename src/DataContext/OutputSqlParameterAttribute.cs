/*
 * Attribute that carries a ParameterDirection, such as Output or InputOutput, set when applied and
 * exposed through ParamDirection.
 */
using System;
using System.Data;

namespace Ethics.HelperModules.DataContext
{
    public class OutputSqlParameterAttribute : Attribute
    {
        public ParameterDirection ParamDirection { get; set; }

        public OutputSqlParameterAttribute(ParameterDirection _direction)
        {
            ParamDirection = _direction;
        }
    }
}
