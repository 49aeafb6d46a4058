using System.IO;
using TordeLio.OBTARO.DAL;

namespace TordeLio.OBTAROModule.MyRoutes
{
    /// <summary>
    /// The local SQLite database file (Database\OBTARO_Windows.sqlite beside the DAL).
    /// </summary>
    public static class SQLiteDBUtils
    {
        /// <summary>
        /// Size of the database file in MB; 0 when the file does not exist.
        /// </summary>
        public static double GetDBSizeInMB()
        {
            FileInfo dbFile = new FileInfo(Path.Combine(DataUtils.directory, "Database", "OBTARO_Windows.sqlite"));
            return dbFile.Exists ? dbFile.Length / (1024.0 * 1024.0) : 0;
        }
    }
}
