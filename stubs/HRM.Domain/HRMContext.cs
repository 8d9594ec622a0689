// Stand-in for the HRM product's data context (HRM.Domain), which can't be had here: only the
// raw query that QUADARIO.Security calls, run on the database that the connection string "HRM"
// of the caller's .config names. HRM.sql beside this file creates the table it reads.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Dynamic;

namespace HRM.Domain
{
    public static class HRMContext
    {
        /// <summary>
        /// Rows as dynamic objects whose members are the column names; DBNull is read as null.
        /// </summary>
        public static IEnumerable<dynamic> Query(string sql, params object[] parms)
        {
            var setting = ConfigurationManager.ConnectionStrings["HRM"];
            var factory = DbProviderFactories.GetFactory(string.IsNullOrEmpty(setting.ProviderName) ? "System.Data.SqlClient" : setting.ProviderName);
            var rows = new List<dynamic>();
            using (var connection = factory.CreateConnection())
            {
                connection.ConnectionString = setting.ConnectionString;
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < parms.Length; i++)
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "@" + i;
                        parameter.Value = parms[i] ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            IDictionary<string, object> row = new ExpandoObject();
                            for (int i = 0; i < reader.FieldCount; i++)
                                row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            rows.Add(row);
                        }
                    }
                }
            }
            return rows;
        }
    }
}
