// Stand-in for the Devart SQLite ADO.NET driver (Devart.Data.SQLite): a command that hands on to a
// System.Data.SQLite command, so it runs on the wrapped connection and transaction.
using System.Data;
using System.Data.Common;

namespace Devart.Data.SQLite
{
    public class SQLiteCommand : DbCommand
    {
        internal readonly System.Data.SQLite.SQLiteCommand Inner;
        private readonly SQLiteParameterCollection parameters;
        private SQLiteConnection connection;
        private SQLiteTransaction transaction;

        public SQLiteCommand()
            : this(new System.Data.SQLite.SQLiteCommand())
        {
        }

        internal SQLiteCommand(System.Data.SQLite.SQLiteCommand inner)
        {
            Inner = inner;
            parameters = new SQLiteParameterCollection(inner.Parameters);
        }

        public override string CommandText
        {
            get { return Inner.CommandText; }
            set { Inner.CommandText = value; }
        }

        public override int CommandTimeout
        {
            get { return Inner.CommandTimeout; }
            set { Inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return Inner.CommandType; }
            set { Inner.CommandType = value; }
        }

        public override bool DesignTimeVisible
        {
            get { return Inner.DesignTimeVisible; }
            set { Inner.DesignTimeVisible = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return Inner.UpdatedRowSource; }
            set { Inner.UpdatedRowSource = value; }
        }

        public new SQLiteParameterCollection Parameters => parameters;

        protected override DbParameterCollection DbParameterCollection => parameters;

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (SQLiteConnection)value;
                Inner.Connection = connection?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set
            {
                transaction = (SQLiteTransaction)value;
                Inner.Transaction = (System.Data.SQLite.SQLiteTransaction)transaction?.Inner;
            }
        }

        public override void Cancel() => Inner.Cancel();

        public override void Prepare() => Inner.Prepare();

        /// <summary>
        /// Each parameter is bound by the type of its current value, as the driver does; System.Data.SQLite
        /// would keep the type of the first value set (BulkInsert starts every parameter as a string).
        /// </summary>
        public override int ExecuteNonQuery()
        {
            foreach (System.Data.SQLite.SQLiteParameter parameter in Inner.Parameters)
            {
                parameter.ResetDbType();
            }
            return Inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar() => Inner.ExecuteScalar();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Inner.ExecuteReader(behavior);

        protected override DbParameter CreateDbParameter() => Inner.CreateParameter();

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
