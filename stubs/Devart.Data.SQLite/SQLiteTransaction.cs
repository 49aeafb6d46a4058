// Stand-in for the Devart SQLite ADO.NET driver (Devart.Data.SQLite): a transaction that hands on to a
// System.Data.SQLite transaction.
using System.Data;
using System.Data.Common;

namespace Devart.Data.SQLite
{
    public class SQLiteTransaction : DbTransaction
    {
        private readonly SQLiteConnection connection;
        internal readonly DbTransaction Inner;

        internal SQLiteTransaction(SQLiteConnection connection, DbTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        protected override DbConnection DbConnection => connection;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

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
