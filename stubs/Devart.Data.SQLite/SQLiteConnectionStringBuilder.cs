// Stand-in for the Devart SQLite ADO.NET driver (Devart.Data.SQLite): builds the connection string
// that the wrapped System.Data.SQLite connection opens.
using System.Data.Common;

namespace Devart.Data.SQLite
{
    public class SQLiteConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// The database file ("Data Source").
        /// </summary>
        public string DataSource
        {
            get { return TryGetValue("Data Source", out object value) ? (string)value : null; }
            set { this["Data Source"] = value; }
        }
    }
}
