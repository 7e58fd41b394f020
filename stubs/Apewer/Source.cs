// Stand-in for Apewer's SQLite access (Apewer.Source), written from the callers in MesKeeper: records with
// [Table]/[Column] attributes, tables created and mended from them, inserts with parameters. It hands
// on to Microsoft.Data.Sqlite over the system's libsqlite3.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace Apewer.Source
{

    public enum ColumnType
    {
        Int64,
        String,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public TableAttribute(string name = null, string store = null) { Name = name; Store = store; }
        public string Name { get; }
        public string Store { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string field = null, ColumnType type = ColumnType.String) { Field = field; Type = type; }
        public string Field { get; }
        public ColumnType Type { get; }
    }

    /// <summary>Marks a record whose Key is the table's primary key.</summary>
    public interface IRecordPrimaryKey { }

    /// <summary>Base of the stored records: a text key and a flag.</summary>
    public abstract class Record
    {
        [Column("_key", ColumnType.String)]
        public string Key { get; set; }

        [Column("_flag", ColumnType.Int64)]
        public long Flag { get; set; }
    }

    /// <summary>A SQLite database file.</summary>
    public class Sqlite : IDisposable
    {

        private static readonly object ProviderLocker = new object();
        private static bool _provider;
        private readonly SqliteConnection _connection;

        public Sqlite(string path)
        {
            lock (ProviderLocker)
            {
                if (!_provider) SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
                _provider = true;
            }
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
        }

        /// <summary>Throws the database's exceptions instead of returning them as text.</summary>
        public bool ThrowAdoException { get; set; }

        private class Column
        {
            public string Field;
            public ColumnType Type;
            public PropertyInfo Property;
        }

        private static string TableName(Type type)
        {
            var table = type.GetCustomAttribute<TableAttribute>(true);
            return table?.Name ?? type.Name;
        }

        private static Column[] Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Select(p => new { p, a = p.GetCustomAttribute<ColumnAttribute>(true) })
                .Where(x => x.a != null && x.p.CanRead)
                .Select(x => new Column { Field = x.a.Field ?? x.p.Name, Type = x.a.Type, Property = x.p })
                .OrderBy(x => x.Property.DeclaringType == type ? 1 : 0)
                .ToArray();
        }

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private void Open()
        {
            if (_connection.State != System.Data.ConnectionState.Open) _connection.Open();
        }

        private string Run(Func<string> action)
        {
            try { return action(); }
            catch (Exception ex)
            {
                if (ThrowAdoException) throw;
                return ex.Message;
            }
        }

        /// <summary>Creates the record's table, or adds its missing columns; null when done, otherwise the error.</summary>
        public string Initialize<T>() where T : Record
        {
            return Run(() =>
            {
                Open();
                var table = TableName(typeof(T));
                var columns = Columns(typeof(T));
                var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = "PRAGMA table_info(" + Quote(table) + ")";
                    using (var reader = command.ExecuteReader()) while (reader.Read()) existing.Add(reader.GetString(1));
                }
                var primary = typeof(IRecordPrimaryKey).IsAssignableFrom(typeof(T));
                string Definition(Column c) => Quote(c.Field) + (c.Type == ColumnType.Int64 ? " INTEGER" : " TEXT") + (primary && c.Field == "_key" ? " PRIMARY KEY" : "");
                var sql = existing.Count == 0
                    ? new[] { "CREATE TABLE " + Quote(table) + " (" + string.Join(", ", columns.Select(Definition)) + ")" }
                    : columns.Where(c => !existing.Contains(c.Field)).Select(c => "ALTER TABLE " + Quote(table) + " ADD COLUMN " + Quote(c.Field) + (c.Type == ColumnType.Int64 ? " INTEGER" : " TEXT")).ToArray();
                foreach (var text in sql)
                {
                    using (var command = _connection.CreateCommand())
                    {
                        command.CommandText = text;
                        command.ExecuteNonQuery();
                    }
                }
                return null;
            });
        }

        /// <summary>Inserts the record as a row; null when done, otherwise the error.</summary>
        public string Insert(Record record)
        {
            if (record == null) return "没有指定记录。";
            return Run(() =>
            {
                Open();
                var columns = Columns(record.GetType());
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO " + Quote(TableName(record.GetType())) + " (" + string.Join(", ", columns.Select(c => Quote(c.Field)))
                        + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
                    for (var i = 0; i < columns.Length; i++) command.Parameters.AddWithValue("@p" + i, columns[i].Property.GetValue(record) ?? DBNull.Value);
                    command.ExecuteNonQuery();
                }
                return null;
            });
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

    }

}
