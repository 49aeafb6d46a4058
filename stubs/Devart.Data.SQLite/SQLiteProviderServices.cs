// Stand-in for the Devart SQLite ADO.NET driver (Devart.Data.SQLite): Entity Framework 6 provider
// services that hand on to System.Data.SQLite.EF6 and give out this driver's commands.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;

namespace Devart.Data.SQLite
{
    public sealed class SQLiteProviderServices : DbProviderServices
    {
        public static readonly SQLiteProviderServices Instance = new SQLiteProviderServices();

        private static readonly DbProviderServices inner = (DbProviderServices)((IServiceProvider)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return inner.GetProviderManifestToken(((SQLiteConnection)connection).Inner);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return inner.GetProviderManifest(manifestToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return new CommandDefinition(inner.CreateCommandDefinition(providerManifest, commandTree));
        }

        /// <summary>
        /// Wraps each command System.Data.SQLite.EF6 prepares, so it runs on the wrapping connection.
        /// </summary>
        private sealed class CommandDefinition : DbCommandDefinition
        {
            private readonly DbCommandDefinition innerDefinition;

            public CommandDefinition(DbCommandDefinition innerDefinition)
            {
                this.innerDefinition = innerDefinition;
            }

            public override DbCommand CreateCommand()
            {
                return new SQLiteCommand((System.Data.SQLite.SQLiteCommand)innerDefinition.CreateCommand());
            }
        }
    }
}
