/*
 * Maps each subclass T to one table by reflection and builds parameterized T-SQL for it. Reads go
 * through All, which Single calls, into Query; Paged builds its own SQL but shares the same
 * helpers. Query fills a new T for each row by matching column names to properties, ignoring case.
 * Writes go through Insert, Update and Delete or their Transacted forms, which differ only in the
 * Db they run on. All state is static for each T and shared by every instance: the Db, the table
 * name, the key name and the cached list of mapped properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace QUADARIO.Security
{
    /// <summary>
    /// Active record under every entity: one table per T (the class name unless Init names
    /// another) with an identity key (Id unless Init names another). Only the properties that
    /// have a column of their name in the table are read and written, and the key is never
    /// written.
    /// </summary>
    public abstract class Entity<T> where T : Entity<T>, new()
    {
        private static Db database;
        private static string table = typeof(T).Name;
        private static string primaryKey = "Id";
        /// <summary>
        /// Filled by Mapped from the Db that first asks and reused for every later write of this T;
        /// Init resets it so the next write reads the columns again.
        /// </summary>
        private static List<PropertyInfo> mapped;

        /// <summary>
        /// Nulls keep the defaults: the QUADARIO.Security database, the class name and "Id".
        /// </summary>
        public static void Init(Db db, string table, string primaryKey)
        {
            database = db;
            Entity<T>.table = table ?? typeof(T).Name;
            Entity<T>.primaryKey = primaryKey ?? "Id";
            mapped = null;
        }

        private static Db Database
        {
            // Created on first use when Init was never called or was given a null Db.
            get { return database ?? (database = new NDDb()); }
        }

        private static PropertyInfo Key
        {
            get { return typeof(T).GetProperty(primaryKey); }
        }

        public Entity() { }

        /// <summary>
        /// With defaults, each nullable value property other than the key starts at its type's
        /// default value instead of null.
        /// </summary>
        public Entity(bool defaults)
        {
            if (!defaults)
                return;
            // The key is skipped so it stays null until Insert sets it. Only Nullable<> properties
            // change, so int? becomes 0 and bool? becomes false; a string stays null, because it
            // has no underlying nullable type.
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite && p.Name != primaryKey))
            {
                var type = Nullable.GetUnderlyingType(property.PropertyType);
                if (type != null)
                    property.SetValue(this, Activator.CreateInstance(type));
            }
        }

        #region [ Reading ]
        public T Single(int? id)
        {
            // Delegates to the string overload, which asks All for TOP 1 and gives null when no
            // row matches.
            return Single("[" + primaryKey + "] = @0", id);
        }

        public T Single(string where = null, params object[] parms)
        {
            return All(where, null, 1, parms).FirstOrDefault();
        }

        public IEnumerable<T> All(string where = null, string orderBy = null, int top = 0, params object[] parms)
        {
            // Covers a caller that passes null explicitly as the params array.
            parms = parms ?? new object[0];
            // The TOP count is bound as one more parameter after the caller's. With two where
            // values the text reads TOP (@2) and top goes third in the array. A top of 0 or less
            // leaves TOP out and returns every row.
            var sql = "SELECT " + (top > 0 ? "TOP (@" + parms.Length + ") " : "") + "* FROM [" + table + "]" + Where(where) + OrderBy(orderBy);
            return Query(sql, top > 0 ? parms.Concat(new object[] { top }).ToArray() : parms);
        }

        /// <summary>
        /// One page of rows, page counting from 0, ordered by the key when no order is given.
        /// </summary>
        public IEnumerable<T> Paged(out int totalRows, string where = null, string orderBy = null, int page = 0, int pageSize = 20, params object[] parms)
        {
            parms = parms ?? new object[0];
            // Counted with the same where and values as the page query, but as a separate
            // statement.
            totalRows = Count(where, parms);
            // T-SQL accepts OFFSET … FETCH only after an ORDER BY, hence the fallback to the key.
            var sql = "SELECT * FROM [" + table + "]" + Where(where) + OrderBy(orderBy ?? "[" + primaryKey + "]") +
                " OFFSET @" + parms.Length + " ROWS FETCH NEXT @" + (parms.Length + 1) + " ROWS ONLY";
            // For example, page 1 with pageSize 2 and one where value gives OFFSET @1 ROWS FETCH
            // NEXT @2 ROWS ONLY with values [value, 2, 2], which skips two rows and returns the
            // next two.
            return Query(sql, parms.Concat(new object[] { page * pageSize, pageSize }).ToArray());
        }

        public IEnumerable<T> Query(string sql, params object[] parms)
        {
            // Every row is turned into a T and collected by ToList before returning, so the
            // results are all in memory.
            return Database.Read(sql, parms).Select(row =>
            {
                var entity = new T();
                foreach (var column in (IDictionary<string, object>)row)
                {
                    // Reads do not use Mapped: a column with no public writable property of the
                    // same name is dropped without error.
                    var property = typeof(T).GetProperty(column.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property != null && property.CanWrite)
                        property.SetValue(entity, ConvertTo(column.Value, property.PropertyType));
                }
                return entity;
            }).ToList();
        }
        #endregion

        #region [ Writing ]
        /// <summary>
        /// Inserts the row, then sets the key to the new identity and returns it.
        /// </summary>
        public virtual int Insert()
        {
            return InsertInto(Database);
        }

        public virtual void Update()
        {
            UpdateIn(Database);
        }

        public virtual void Delete()
        {
            DeleteFrom(Database);
        }

        /// <summary>
        /// Inside the transaction that db holds, as a UnitOfWork runs it.
        /// </summary>
        public void TransactedInsert(Db db)
        {
            InsertInto(db);
        }

        public void TransactedUpdate(Db db)
        {
            UpdateIn(db);
        }

        public void TransactedDelete(Db db)
        {
            DeleteFrom(db);
        }

        private int InsertInto(Db db)
        {
            // The key is left out so the database assigns the identity. Properties become @0, @1 …
            // in Mapped order, and their values are taken in that same order. When no other column
            // is mapped, the row goes in as DEFAULT VALUES.
            var properties = Mapped(db).Where(p => p.Name != primaryKey).ToList();
            var sql = "INSERT INTO [" + table + "]" + (properties.Count == 0 ? " DEFAULT VALUES" :
                " (" + string.Join(", ", properties.Select(p => "[" + p.Name + "]")) + ") VALUES (" + string.Join(", ", properties.Select((p, i) => "@" + i)) + ")") +
                "; SELECT SCOPE_IDENTITY()";
            // SCOPE_IDENTITY returns the identity made by this insert as a numeric value, hence
            // the conversion to int.
            var id = Convert.ToInt32(db.Scalar(sql, properties.Select(p => p.GetValue(this)).ToArray()));
            // Writing the id back lets callers, and later Update or Delete calls on this object,
            // find the row.
            Key.SetValue(this, id);
            return id;
        }

        private void UpdateIn(Db db)
        {
            var properties = Mapped(db).Where(p => p.Name != primaryKey).ToList();
            // For mapped Ten and ThuTu this gives SET [Ten] = @0, [ThuTu] = @1 WHERE [Id] = @2,
            // with the key value appended last. Every mapped column is written, so a property left
            // null overwrites the stored value.
            var sql = "UPDATE [" + table + "] SET " + string.Join(", ", properties.Select((p, i) => "[" + p.Name + "] = @" + i)) +
                " WHERE [" + primaryKey + "] = @" + properties.Count;
            db.Execute(sql, properties.Select(p => p.GetValue(this)).Concat(new[] { Key.GetValue(this) }).ToArray());
        }

        private void DeleteFrom(Db db)
        {
            // Rows are matched by the key alone.
            db.Execute("DELETE FROM [" + table + "] WHERE [" + primaryKey + "] = @0", Key.GetValue(this));
        }
        #endregion

        #region [ Aggregates ]
        public object Scalar(string operation, string column, string where = null, params object[] parms)
        {
            // Operation and column are pasted into the text as given; only the where values are
            // bound.
            return Database.Scalar("SELECT " + operation + "(" + column + ") FROM [" + table + "]" + Where(where), parms);
        }

        public int Count(string where = null, params object[] parms)
        {
            return Convert.ToInt32(Scalar("COUNT", "*", where, parms));
        }

        public object Max(string column = null, string where = null, params object[] parms)
        {
            // Max and Min use the key column when none is named.
            return Scalar("MAX", column ?? primaryKey, where, parms);
        }

        public object Min(string column = null, string where = null, params object[] parms)
        {
            return Scalar("MIN", column ?? primaryKey, where, parms);
        }

        public object Sum(string column, string where = null, params object[] parms)
        {
            return Scalar("SUM", column, where, parms);
        }

        public void Execute(string sql, params object[] parms)
        {
            Database.Execute(sql, parms);
        }
        #endregion

        /// <summary>
        /// The properties that have a column of their name in the table.
        /// </summary>
        private static List<PropertyInfo> Mapped(Db db)
        {
            if (mapped == null)
            {
                var columns = db.Columns(table);
                // Matching ignores case, but the SQL uses the property's own name as the column
                // name. A property must be both readable and writable to be mapped.
                mapped = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && columns.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToList();
            }
            return mapped;
        }

        private static string Where(string where)
        {
            // Null or empty adds no clause; the same holds for OrderBy below.
            return string.IsNullOrEmpty(where) ? "" : " WHERE " + where;
        }

        private static string OrderBy(string orderBy)
        {
            return string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY " + orderBy;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null)
                return null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // A value already of the target type, after unwrapping Nullable, is returned
            // unchanged.
            if (target.IsInstanceOfType(value))
                return value;
            // A byte[] is read as the GUID's bytes; anything else is parsed from its text.
            if (target == typeof(Guid))
                return value is byte[] bytes ? new Guid(bytes) : new Guid(value.ToString());
            // The invariant culture makes the conversion independent of the machine's locale. For
            // example, an Int64 read for an int? property becomes Int32, and a value outside the
            // Int32 range throws OverflowException.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
