// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which can't be had: the drive model
// databases are SQLite files here, opened through System.Data.SQLite. The password is kept but not sent,
// since such a file has no encryption.
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnectionStringBuilder
    {
        static SqlCeConnectionStringBuilder()
        {
            // An installed SQL Server Compact registers its provider name machine-wide; here it is
            // registered with Entity Framework the first time a connection string is built.
            SqlCeDbConfiguration.Register();
        }

        public string DataSource { get; set; }

        public string Password { get; set; }

        public override string ToString()
        {
            // Like SQL Server Compact, opening a file that isn't there fails instead of creating it.
            return new SQLiteConnectionStringBuilder { DataSource = this.DataSource, FailIfMissing = true }.ToString();
        }
    }
}
