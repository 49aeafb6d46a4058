// Stand-in for the Devart SQLite ADO.NET driver (Devart.Data.SQLite): a connection that hands every
// call on to a System.Data.SQLite connection.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;

namespace Devart.Data.SQLite
{
    public class SQLiteConnection : DbConnection
    {
        internal readonly System.Data.SQLite.SQLiteConnection Inner = new System.Data.SQLite.SQLiteConnection();
        private bool readUncommitted;

        static SQLiteConnection()
        {
            SQLiteEntityFrameworkConfiguration.Register();
        }

        public SQLiteConnection()
        {
            Inner.StateChange += (sender, e) => OnStateChange(e);
        }

        public SQLiteConnection(string connectionString)
            : this()
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Switches shared cache mode on for every connection the process opens from now on,
        /// through the native call that System.Data.SQLite keeps internal.
        /// </summary>
        public static void EnableSharedCache()
        {
            typeof(System.Data.SQLite.SQLiteConnection).Assembly.GetType("System.Data.SQLite.UnsafeNativeMethods")
                .GetMethod("sqlite3_enable_shared_cache", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { 1 });
        }

        /// <summary>
        /// The data source is a Windows path (folder\Database\file); elsewhere its backslashes are
        /// read as folder separators. "Read Uncommitted" is applied when the connection opens.
        /// </summary>
        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set
            {
                var builder = new System.Data.SQLite.SQLiteConnectionStringBuilder(value ?? string.Empty);
                if (builder.DataSource != null && Path.DirectorySeparatorChar != '\\')
                {
                    builder.DataSource = builder.DataSource.Replace('\\', Path.DirectorySeparatorChar);
                }
                readUncommitted = builder.TryGetValue("Read Uncommitted", out object readUncommittedValue) && Convert.ToBoolean(readUncommittedValue);
                Inner.ConnectionString = builder.ConnectionString;
            }
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        protected override DbProviderFactory DbProviderFactory => SQLiteProviderFactory.Instance;

        public override void Open()
        {
            Inner.Open();
            Inner.BindFunction(new System.Data.SQLite.SQLiteFunctionAttribute("TruncateTime", 1, System.Data.SQLite.FunctionType.Scalar), new SQLiteTruncateTimeFunction());
            if (readUncommitted)
            {
                using (var command = Inner.CreateCommand())
                {
                    command.CommandText = "PRAGMA read_uncommitted = 1";
                    command.ExecuteNonQuery();
                }
            }
        }

        public override void Close() => Inner.Close();

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public new SQLiteTransaction BeginTransaction() => (SQLiteTransaction)BeginDbTransaction(IsolationLevel.Unspecified);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SQLiteTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        public new SQLiteCommand CreateCommand() => new SQLiteCommand { Connection = this };

        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
