// Stand-in for the Devart SQLite ADO.NET driver (Devart.Data.SQLite): the SQL function TruncateTime
// that Entity Framework 6 emits for DbFunctions.TruncateTime, which System.Data.SQLite lacks.
using System;
using System.Data.SQLite;
using System.Globalization;

namespace Devart.Data.SQLite
{
    internal sealed class SQLiteTruncateTimeFunction : SQLiteFunction
    {
        /// <summary>
        /// The stored date at midnight, written back in the connection's date format; null stays null.
        /// </summary>
        public override object Invoke(object[] args)
        {
            if (args[0] == null || args[0] is DBNull)
            {
                return DBNull.Value;
            }
            return SQLiteConvert.ToDateTime(Convert.ToString(args[0], CultureInfo.InvariantCulture)).Date;
        }
    }
}
