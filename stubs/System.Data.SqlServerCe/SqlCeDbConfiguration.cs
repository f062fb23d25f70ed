// Stand-in for SQL Server Compact 4.0: registers the provider name System.Data.SqlServerCe.4.0 with
// Entity Framework 6, served by System.Data.SQLite's EF6 provider.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace System.Data.SqlServerCe
{
    internal sealed class SqlCeDbConfiguration : DbConfiguration
    {
        public const string ProviderInvariantName = "System.Data.SqlServerCe.4.0";

        private static readonly Lazy<bool> registered = new Lazy<bool>(() =>
        {
            DbConfiguration.SetConfiguration(new SqlCeDbConfiguration());
            return true;
        });

        public SqlCeDbConfiguration()
        {
            DbProviderFactory factory = SQLiteProviderFactory.Instance;
            this.SetProviderFactory(ProviderInvariantName, factory);
            this.SetProviderServices(ProviderInvariantName, (DbProviderServices)((IServiceProvider)factory).GetService(typeof(DbProviderServices)));
            this.SetProviderFactoryResolver(new ProviderFactoryResolver());
        }

        internal static void Register()
        {
            _ = registered.Value;
        }

        /// <summary>
        /// The .NET Standard build of SQLiteConnection names no provider factory, so Entity Framework
        /// is told it here; other connections keep the framework's own lookup.
        /// </summary>
        private sealed class ProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteProviderFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
