// Stand-in for SQL Server (see StandInFactory): a connection. All connections opened with the same
// connection string share one SQLite connection, so that a second connection may work while a
// transaction is open, as on SQL Server, and an in-memory database lives as long as the process.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInConnection : DbConnection
    {
        private static readonly Dictionary<string, SqliteConnection> shared = new Dictionary<string, SqliteConnection>();
        private ConnectionState state = ConnectionState.Closed;

        static StandInConnection()
        {
            SqliteFunction.RegisterFunction(typeof(ContainsFunction));
            SqliteFunction.RegisterFunction(typeof(FreeTextFunction));
        }

        internal SqliteConnection Sqlite { get; private set; }

        public override string ConnectionString { get; set; }

        public override string Database
        {
            get { return "main"; }
        }

        public override string DataSource
        {
            get { return ConnectionString; }
        }

        public override string ServerVersion
        {
            get { return Sqlite?.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return state; }
        }

        public override void Open()
        {
            lock (shared)
            {
                if (!shared.TryGetValue(ConnectionString, out var sqlite))
                {
                    sqlite = new SqliteConnection(ConnectionString);
                    sqlite.Open();
                    shared[ConnectionString] = sqlite;
                }
                Sqlite = sqlite;
            }
            state = ConnectionState.Open;
        }

        /// <summary>
        /// The shared SQLite connection stays open.
        /// </summary>
        public override void Close()
        {
            state = ConnectionState.Closed;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Sqlite.BeginTransaction();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }
    }
}
