using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Dynamic;
using System.Linq;

namespace QUADARIO.Security
{
    /// <summary>
    /// One database, named by a connection string of the caller's .config and opened through the
    /// provider that the string names. Between BeginTransaction and EndTransaction it holds one
    /// connection and its transaction, and every command run through it joins them; otherwise
    /// each command opens a connection of its own.
    /// </summary>
    public class Db
    {
        private readonly DbProviderFactory factory;
        private readonly string connectionString;
        private DbConnection connection;
        private DbTransaction transaction;

        public Db(string connectionStringName)
        {
            var setting = ConfigurationManager.ConnectionStrings[connectionStringName];
            factory = DbProviderFactories.GetFactory(string.IsNullOrEmpty(setting.ProviderName) ? "System.Data.SqlClient" : setting.ProviderName);
            connectionString = setting.ConnectionString;
        }

        public void BeginTransaction()
        {
            connection = Open();
            transaction = connection.BeginTransaction();
        }

        public void EndTransaction()
        {
            transaction.Commit();
            Close();
        }

        /// <summary>
        /// Rolls back the transaction still open; once it has ended this does nothing.
        /// </summary>
        public void RollbackTransaction()
        {
            if (transaction == null)
                return;
            transaction.Rollback();
            Close();
        }

        public int Execute(string sql, params object[] parms)
        {
            return Run(sql, parms, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// The first column of the first row, with DBNull read as null.
        /// </summary>
        public object Scalar(string sql, params object[] parms)
        {
            var value = Run(sql, parms, command => command.ExecuteScalar());
            return value == DBNull.Value ? null : value;
        }

        /// <summary>
        /// The rows of the query as dynamic objects whose members are the column names, with
        /// DBNull read as null.
        /// </summary>
        public List<ExpandoObject> Read(string sql, params object[] parms)
        {
            return Run(sql, parms, command =>
            {
                var rows = new List<ExpandoObject>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDictionary<string, object> row = new ExpandoObject();
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add((ExpandoObject)row);
                    }
                }
                return rows;
            });
        }

        /// <summary>
        /// The names of the table's columns.
        /// </summary>
        public List<string> Columns(string table)
        {
            return Run("SELECT * FROM [" + table + "] WHERE 1 = 0", null, command =>
            {
                using (var reader = command.ExecuteReader())
                    return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
            });
        }

        private TResult Run<TResult>(string sql, object[] parms, Func<DbCommand, TResult> run)
        {
            var ownConnection = transaction == null ? Open() : null;
            try
            {
                using (var command = (ownConnection ?? connection).CreateCommand())
                {
                    command.CommandText = sql;
                    command.Transaction = transaction;
                    var values = parms ?? new object[0];
                    for (int i = 0; i < values.Length; i++)
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "@" + i;
                        parameter.Value = values[i] ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    return run(command);
                }
            }
            finally
            {
                ownConnection?.Dispose();
            }
        }

        private DbConnection Open()
        {
            var opened = factory.CreateConnection();
            opened.ConnectionString = connectionString;
            opened.Open();
            return opened;
        }

        private void Close()
        {
            transaction.Dispose();
            transaction = null;
            connection.Dispose();
            connection = null;
        }
    }
}
