// Stand-in for the Devart SQLite ADO.NET driver (Devart.Data.SQLite): registers the provider with
// Entity Framework 6 in code, so a context over this driver's connection works without a config file.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;

namespace Devart.Data.SQLite
{
    internal sealed class SQLiteEntityFrameworkConfiguration : IDbDependencyResolver, IProviderInvariantName
    {
        public const string InvariantName = "Devart.Data.SQLite";

        public string Name => InvariantName;

        /// <summary>
        /// Adds the provider when Entity Framework loads its configuration. Once that configuration
        /// is in use it can take no more; the program's config file then has to name the provider.
        /// </summary>
        internal static void Register()
        {
            try
            {
                DbConfiguration.Loaded += (sender, e) => e.AddDependencyResolver(new SQLiteEntityFrameworkConfiguration(), false);
            }
            catch (InvalidOperationException)
            {
            }
        }

        public object GetService(Type type, object key)
        {
            if (type == typeof(DbProviderFactory) && InvariantName.Equals(key))
            {
                return SQLiteProviderFactory.Instance;
            }
            if (type == typeof(DbProviderServices) && InvariantName.Equals(key))
            {
                return SQLiteProviderServices.Instance;
            }
            if (type == typeof(IProviderInvariantName) && key is SQLiteProviderFactory)
            {
                return this;
            }
            // The database is made from the shipped schema script, never by Entity Framework.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDatabaseInitializer<>))
            {
                return Activator.CreateInstance(typeof(NullDatabaseInitializer<>).MakeGenericType(type.GetGenericArguments()));
            }
            return null;
        }

        public IEnumerable<object> GetServices(Type type, object key)
        {
            object service = GetService(type, key);
            return service == null ? new object[0] : new[] { service };
        }
    }
}
