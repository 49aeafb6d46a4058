// Stand-in for the Devart SQLite ADO.NET driver (Devart.Data.SQLite): the provider factory of the
// wrapping connection, through which Entity Framework 6 finds the provider.
using System.Data.Common;

namespace Devart.Data.SQLite
{
    public sealed class SQLiteProviderFactory : DbProviderFactory
    {
        public static readonly SQLiteProviderFactory Instance = new SQLiteProviderFactory();

        public override DbConnection CreateConnection() => new SQLiteConnection();
    }
}
