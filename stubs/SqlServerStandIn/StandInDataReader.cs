// Stand-in for SQL Server (see StandInFactory): a data reader. SQLite reads the INTEGER key that
// an INT IDENTITY column becomes as Int64; SQL Server hands it back as Int32, and so does this.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInDataReader : DbDataReader
    {
        private readonly SqliteDataReader sqlite;

        public StandInDataReader(SqliteDataReader sqlite)
        {
            this.sqlite = sqlite;
        }

        private bool IsIdentity(int ordinal)
        {
            return string.Equals(sqlite.GetDataTypeName(ordinal), "INTEGER", StringComparison.OrdinalIgnoreCase);
        }

        public override object GetValue(int ordinal)
        {
            var value = sqlite.GetValue(ordinal);
            // SqlDataReader returns each column at its SQL Server type, while here every column
            // SQLite types as INTEGER comes back as int, and a value outside the Int32 range
            // throws OverflowException from the checked cast.
            return value is long number && IsIdentity(ordinal) ? (object)checked((int)number) : value;
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override Type GetFieldType(int ordinal)
        {
            return IsIdentity(ordinal) ? typeof(int) : sqlite.GetFieldType(ordinal);
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => sqlite.Depth;
        public override int FieldCount => sqlite.FieldCount;
        public override bool HasRows => sqlite.HasRows;
        public override bool IsClosed => sqlite.IsClosed;
        public override int RecordsAffected => sqlite.RecordsAffected;
        public override bool Read() => sqlite.Read();
        public override bool NextResult() => sqlite.NextResult();
        public override void Close() => sqlite.Close();
        public override DataTable GetSchemaTable() => sqlite.GetSchemaTable();
        public override string GetName(int ordinal) => sqlite.GetName(ordinal);
        public override int GetOrdinal(string name) => sqlite.GetOrdinal(name);
        /// <summary>
        /// Reports SQLite's type names, such as INTEGER, where SqlDataReader reports SQL Server
        /// names such as int.
        /// </summary>
        public override string GetDataTypeName(int ordinal) => sqlite.GetDataTypeName(ordinal);
        public override bool IsDBNull(int ordinal) => sqlite.IsDBNull(ordinal);
        public override bool GetBoolean(int ordinal) => sqlite.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => sqlite.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => sqlite.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => sqlite.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => sqlite.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override DateTime GetDateTime(int ordinal) => sqlite.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => sqlite.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => sqlite.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => sqlite.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => sqlite.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => sqlite.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => sqlite.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => sqlite.GetInt64(ordinal);
        public override string GetString(int ordinal) => sqlite.GetString(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
    }
}
