// Stand-in for SQL Server (see StandInFactory): a command, whose T-SQL is rewritten for SQLite
// when it runs.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInCommand : DbCommand
    {
        private readonly SqliteCommand sqlite = new SqliteCommand();

        public override string CommandText { get; set; }

        /// <summary>
        /// Stored but never passed to the SQLite command, so it limits nothing here; SqlCommand
        /// stops a command after this many seconds, 30 by default.
        /// </summary>
        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection { get; set; }

        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return sqlite.Parameters; }
        }

        protected override DbParameter CreateDbParameter()
        {
            return sqlite.CreateParameter();
        }

        public override int ExecuteNonQuery()
        {
            return Prepared().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Prepared().ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new StandInDataReader(Prepared().ExecuteReader());
        }

        public override void Prepare()
        {
        }

        public override void Cancel()
        {
            sqlite.Cancel();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                sqlite.Dispose();
            base.Dispose(disposing);
        }

        private SqliteCommand Prepared()
        {
            sqlite.Connection = ((StandInConnection)DbConnection).Sqlite;
            sqlite.Transaction = (SqliteTransaction)DbTransaction;
            sqlite.CommandText = TSql.ToSqlite(CommandText);
            return sqlite;
        }
    }
}
