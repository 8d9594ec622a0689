// Stand-in for SQL Server, which can't run here: the provider factory of an SQLite database that
// runs the T-SQL this library sends. Register it under <system.data><DbProviderFactories> and
// name its invariant as the providerName of the connection strings.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }
    }
}
