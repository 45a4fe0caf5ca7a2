/*
 * Empty entry point: Main accepts its arguments and does nothing with them.
 */
using System.Data.SqlClient;

namespace Ethics.HelperModules
{
    class Program
    {
        static void Main(string[] args)
        {
            
        }
    }
}
