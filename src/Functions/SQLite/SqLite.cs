/*
 * Keeps a local SQLite copy of the model types passed in, one table per type, with schemas and SQL
 * built by reflection over public read-write properties. The constructor opens one connection to
 * local.db under local application data and creates missing tables. Writes go through Save, which
 * converts values with ToDb; reads go through Query and Rows, which map columns back with FromDb.
 * Every database call takes the same lock on the shared connection, and SubFile tables get an
 * extra FileStatus column that SelectFiles and UpdateFileStatuses filter and set.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SybeFen.Models;

namespace SybeFen.Functions.SQLite
{
    /// <summary>
    /// Stored as integers in the SubFile table's FileStatus column; Last (0) is that column's
    /// default for rows inserted without a status.
    /// </summary>
    public enum FileStatus
    {
        Last = 0,
        Backuped = 1,
        WaitingDeleted = 2
    }

    public static class TableNames
    {
        /// <summary>
        /// These equal the model class names that CreateTables uses as table names, so SQL built
        /// from them targets the same tables.
        /// </summary>
        public const string Backup = nameof(Models.Backup);
        public const string SubFile = nameof(Models.SubFile);
        public const string VersionedFileData = nameof(Models.VersionedFileData);
    }

    /// <summary>
    /// Local copy of the portal's records. One connection stays open for all calls, because TEMP
    /// tables made by one call are read by the next; the lock keeps calls from different threads
    /// apart.
    /// </summary>
    public class SqLite
    {
        /// <summary>
        /// Dates are stored as invariant text in this pattern, which sorts chronologically as a
        /// string but drops milliseconds and Kind.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly Type[] _tables;
        private readonly SQLiteConnection _connection;
        private readonly object _lock = new object();

        public SqLite(Type[] tables)
        {
            _tables = tables;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SybeFen");
            Directory.CreateDirectory(folder);
            // SQLite creates the file on first open if it does not exist.
            _connection = new SQLiteConnection($"Data Source={Path.Combine(folder, "local.db")}");
            _connection.Open();
            CreateTables();
        }

        /// <summary>
        /// A column per public read-write property, in declaration order; Id is the key.
        /// </summary>
        private static PropertyInfo[] Columns(Type type) =>
            type.GetProperties().Where(p => p.CanRead && p.CanWrite).OrderBy(p => p.Name == "Id" ? 0 : 1).ToArray();

        public void CreateTables()
        {
            foreach (Type type in _tables)
            {
                // Id becomes INTEGER PRIMARY KEY, SQLite's rowid alias, so a NULL Id gets a new
                // rowid while 0 is stored as 0. Other columns take their type from SqlType; a
                // string Name gives "Name TEXT".
                var columns = Columns(type).Select(p => p.Name == "Id" ? "Id INTEGER PRIMARY KEY" : $"{p.Name} {SqlType(p.PropertyType)}").ToList();
                if (type == typeof(SubFile))
                    columns.Add($"FileStatus INTEGER DEFAULT {(int)FileStatus.Last}");
                // IF NOT EXISTS leaves an existing table's columns as they are, even if the type
                // now has more properties.
                Execute($"CREATE TABLE IF NOT EXISTS {type.Name} ({string.Join(", ", columns)})");
            }
        }

        /// <summary>
        /// Tables are created first so the DELETEs always find them. With recreate, every table is
        /// emptied but keeps its schema.
        /// </summary>
        public void CheckDbFileAndCreate(bool recreate = false)
        {
            CreateTables();
            if (recreate)
                foreach (Type type in _tables)
                    Execute($"DELETE FROM {type.Name}");
        }

        /// <summary>
        /// New Ids are inserted; for an Id that already exists, ON CONFLICT updates every other
        /// column of that row.
        /// </summary>
        public void InsertOrUpdateData<T>(List<T> data) => Save(data, "INSERT INTO", true);

        /// <summary>
        /// Replaces the rows that have these Ids and keeps every other row.
        /// </summary>
        public void RemoveAllAndInsert<T>(List<T> data) => Save(data, "INSERT OR REPLACE INTO", false);

        private void Save<T>(List<T> data, string verb, bool upsert)
        {
            var columns = Columns(typeof(T));
            // Example for a type with Id and Name: "INSERT INTO T (Id, Name) VALUES (@Id, @Name)".
            // The upsert appends " ON CONFLICT(Id) DO UPDATE SET Name=excluded.Name". Skip(1)
            // relies on Columns putting Id first.
            string sql = $"{verb} {typeof(T).Name} ({string.Join(", ", columns.Select(c => c.Name))}) VALUES ({string.Join(", ", columns.Select(c => "@" + c.Name))})";
            if (upsert)
                sql += " ON CONFLICT(Id) DO UPDATE SET " + string.Join(", ", columns.Skip(1).Select(c => $"{c.Name}=excluded.{c.Name}"));
            lock (_lock)
            {
                // All items share one transaction under the lock. Either all rows commit, or an
                // exception leaves it uncommitted and disposal rolls it back. An empty list
                // commits nothing.
                using (var transaction = _connection.BeginTransaction())
                {
                    foreach (T item in data)
                        using (var command = new SQLiteCommand(sql, _connection, transaction))
                        {
                            foreach (PropertyInfo column in columns)
                                command.Parameters.AddWithValue("@" + column.Name, ToDb(column.GetValue(item)));
                            command.ExecuteNonQuery();
                        }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// This method and ExecuteQueryAndFetchDataAnyType both delegate to Query unchanged.
        /// </summary>
        public List<T> ExecuteQueryAndFetchData<T>(string sql) where T : new() => Query<T>(sql);

        public List<T> ExecuteQueryAndFetchDataAnyType<T>(string sql) where T : new() => Query<T>(sql);

        /// <summary>
        /// Reads every row of the result, then returns the first one or null when there are none.
        /// </summary>
        public T FetchSingle<T>(string sql) where T : class, new() => Query<T>(sql).FirstOrDefault();

        /// <summary>
        /// Runs synchronously on the caller's thread and wraps the finished result.
        /// </summary>
        public Task<T> FetchSingleAsync<T>(string sql) where T : class, new() => Task.FromResult(FetchSingle<T>(sql));

        /// <summary>
        /// True when the first column of the first row is a number above zero, such as a COUNT(*)
        /// of 3. No row or NULL counts as 0, and non-numeric text throws.
        /// </summary>
        public bool CheckIfExists(string sql) => Convert.ToInt64(Scalar(sql) ?? 0) > 0;

        /// <summary>
        /// SUM over no rows is NULL in SQLite; Scalar turns that into null and this maps it to 0.
        /// </summary>
        public long GetSumOfSize(string sql) => Convert.ToInt64(Scalar(sql) ?? 0);

        /// <summary>
        /// Both paths hold the lock, and Execute takes the same lock again, which C# lock allows on
        /// the same thread. The returned task is already complete.
        /// </summary>
        public Task ExecuteNonQueryAsync(string sql, bool inTransaction = false)
        {
            lock (_lock)
            {
                if (!inTransaction)
                    Execute(sql);
                else
                    using (var transaction = _connection.BeginTransaction())
                    using (var command = new SQLiteCommand(sql, _connection, transaction))
                    {
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns the first column of every row as invariant text, with NULL as null; a REAL 1.5
        /// becomes "1.5" under any culture.
        /// </summary>
        public Task<List<string>> QueryResults(string sql) =>
            Task.FromResult(Rows(sql, r => r.IsDBNull(0) ? null : Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture)));

        /// <summary>
        /// Reads "SELECT Id, Path" rows into Path → Id; rows without an Id are left out.
        /// </summary>
        public Task<Dictionary<string, int>> QueryResultsToDictionary(string sql)
        {
            var map = new Dictionary<string, int>();
            // Column 0 is read as the Id and column 1 as the Path. A repeated Path keeps the Id of
            // its last row, and rows with a NULL Id are left out.
            foreach (var row in Rows(sql, r => r.IsDBNull(0) ? null : Tuple.Create(r.GetString(1), Convert.ToInt32(r.GetValue(0)))))
                if (row != null)
                    map[row.Item1] = row.Item2;
            return Task.FromResult(map);
        }

        /// <summary>
        /// Filters on the integer in the extra FileStatus column; Backuped gives WHERE
        /// FileStatus=1.
        /// </summary>
        public List<SubFile> SelectFiles(FileStatus status, bool inTransaction = false) =>
            Query<SubFile>($"SELECT * FROM {TableNames.SubFile} WHERE FileStatus={(int)status}");

        public void UpdateFileStatuses(List<int> ids, FileStatus status, bool inTransaction = false)
        {
            // An empty list does nothing. Ids are joined as numbers, so [4, 9] gives "IN (4, 9)".
            if (ids.Count > 0)
                ExecuteNonQueryAsync($"UPDATE {TableNames.SubFile} SET FileStatus={(int)status} WHERE Id IN ({string.Join(", ", ids)})", inTransaction);
        }

        private void Execute(string sql)
        {
            lock (_lock)
                using (var command = new SQLiteCommand(sql, _connection))
                    command.ExecuteNonQuery();
        }

        private object Scalar(string sql)
        {
            lock (_lock)
                using (var command = new SQLiteCommand(sql, _connection))
                {
                    object value = command.ExecuteScalar();
                    // ExecuteScalar gives null when there is no row and DBNull for a NULL value;
                    // both come out as null.
                    return value is DBNull ? null : value;
                }
        }

        private List<TRow> Rows<TRow>(string sql, Func<SQLiteDataReader, TRow> read)
        {
            var rows = new List<TRow>();
            // The reader is drained and disposed inside the lock, so callers get a finished list
            // and the connection is free for the next command.
            lock (_lock)
                using (var command = new SQLiteCommand(sql, _connection))
                using (SQLiteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(read(reader));
            return rows;
        }

        /// <summary>
        /// Columns are matched to properties by name in the order the query returns them; a later
        /// column of the same name wins and columns without a property are ignored.
        /// </summary>
        private List<T> Query<T>(string sql) where T : new()
        {
            // Names match case-insensitively, so a column "filestatus" fills FileStatus. Read-only
            // properties are skipped.
            var properties = typeof(T).GetProperties().Where(p => p.CanWrite).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            return Rows(sql, reader =>
            {
                T item = new T();
                for (int i = 0; i < reader.FieldCount; i++)
                    if (properties.TryGetValue(reader.GetName(i), out PropertyInfo property))
                        property.SetValue(item, FromDb(reader.IsDBNull(i) ? null : reader.GetValue(i), property.PropertyType));
                return item;
            });
        }

        private static string SqlType(Type type)
        {
            // Example: int? maps like int to INTEGER. Bool, enums and long are INTEGER too,
            // matching how ToDb writes them.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(DateTime)) return "TEXT";
            return type == typeof(double) || type == typeof(float) || type == typeof(decimal) ? "REAL" : "INTEGER";
        }

        /// <summary>
        /// Converts values into what SQLite binds: null to DBNull, DateTime to invariant DateFormat
        /// text, bool to 1 or 0, and enums to their integer, so FileStatus.Backuped becomes 1.
        /// </summary>
        private static object ToDb(object value) => value switch
        {
            null => DBNull.Value,
            DateTime date => date.ToString(DateFormat, CultureInfo.InvariantCulture),
            bool flag => flag ? 1 : 0,
            Enum e => Convert.ToInt64(e),
            _ => value
        };

        private static object FromDb(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            // A NULL read into an int gives 0, while into an int? or a string it gives null.
            if (value == null)
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target == typeof(DateTime))
                return value is DateTime date ? date : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (target.IsEnum)
                return Enum.ToObject(target, Convert.ToInt64(value));
            if (target == typeof(bool))
                return Convert.ToInt64(value) != 0;
            // Other types go through Convert.ChangeType; the Int64 that SQLite returns for an
            // INTEGER column becomes Int32 for an int property, and out-of-range values throw
            // OverflowException.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}

namespace SybeFen.Functions.SQLite.Enums
{
    public enum FileIcon
    {
        None = 0,
        BackedUp = 3
    }
}
