// Stand-in for SqlSugar (served by no registry), written from the repo's callers: the client, its
// code-first, maintenance and raw-SQL parts, and the storage underneath, handed to Microsoft.Data.Sqlite.
// Writes are SQL statements with parameters; reads take a table's rows and filter them in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SqlSugar
{
    public interface ISqlSugarClient : IDisposable
    {
        AopProvider Aop { get; }
        CodeFirstProvider CodeFirst { get; }
        DbMaintenanceProvider DbMaintenance { get; }
        AdoProvider Ado { get; }
        /// <summary>A new client on the same settings and the same Aop hooks.</summary>
        ISqlSugarClient CopyNew();
        SugarQueryable<T> Queryable<T>() where T : class, new();
        SugarInsertable<T> Insertable<T>(T entity) where T : class, new();
        SugarInsertable<T> Insertable<T>(List<T> entities) where T : class, new();
        SugarUpdateable<T> Updateable<T>() where T : class, new();
        SugarUpdateable<T> Updateable<T>(T entity) where T : class, new();
        SugarUpdateable<T> Updateable<T>(List<T> entities) where T : class, new();
        SugarDeleteable<T> Deleteable<T>() where T : class, new();
        SugarDeleteable<T> Deleteable<T>(T entity) where T : class, new();
        SugarDeleteable<T> Deleteable<T>(List<T> entities) where T : class, new();
        /// <summary>A key, a list of keys, or a list of entities.</summary>
        SugarDeleteable<T> Deleteable<T>(object keysOrEntities) where T : class, new();
        SugarStorageable<T> Storageable<T>(T entity) where T : class, new();
        SugarStorageable<T> Storageable<T>(List<T> entities) where T : class, new();
        SugarFastest<T> Fastest<T>() where T : class, new();
        SugarNav<T> InsertNav<T>(T entity) where T : class, new();
        SugarNav<T> UpdateNav<T>(T entity) where T : class, new();
    }

    public class SqlSugarClient : ISqlSugarClient
    {
        internal SqlSugarClient(ConnectionConfig config, AopProvider aop)
        {
            Config = config;
            Aop = aop;
            CodeFirst = new CodeFirstProvider(this);
            DbMaintenance = new DbMaintenanceProvider(this);
            Ado = new AdoProvider(this);
        }

        internal ConnectionConfig Config { get; }
        public AopProvider Aop { get; }
        public CodeFirstProvider CodeFirst { get; }
        public DbMaintenanceProvider DbMaintenance { get; }
        public AdoProvider Ado { get; }

        public ISqlSugarClient CopyNew() => new SqlSugarClient(Config, Aop);
        /// <summary>
        /// Queryable here hands on a delegate that reads every row of the table with SELECT * and
        /// filters the list in memory, unlike SqlSugar, which turns the query's expressions into
        /// SQL that runs in the database.
        /// </summary>
        public SugarQueryable<T> Queryable<T>() where T : class, new() => new SugarQueryable<T>(this, () => Rows<T>());
        public SugarInsertable<T> Insertable<T>(T entity) where T : class, new() => new SugarInsertable<T>(this, new List<T> { entity });
        public SugarInsertable<T> Insertable<T>(List<T> entities) where T : class, new() => new SugarInsertable<T>(this, entities);
        public SugarUpdateable<T> Updateable<T>() where T : class, new() => new SugarUpdateable<T>(this, new List<T>());
        public SugarUpdateable<T> Updateable<T>(T entity) where T : class, new() => new SugarUpdateable<T>(this, new List<T> { entity });
        public SugarUpdateable<T> Updateable<T>(List<T> entities) where T : class, new() => new SugarUpdateable<T>(this, entities);
        public SugarDeleteable<T> Deleteable<T>() where T : class, new() => new SugarDeleteable<T>(this, Enumerable.Empty<object>());
        public SugarDeleteable<T> Deleteable<T>(T entity) where T : class, new() => Deleteable<T>(new List<T> { entity });
        public SugarDeleteable<T> Deleteable<T>(List<T> entities) where T : class, new() => new SugarDeleteable<T>(this, entities.Select(Table.Of(typeof(T)).Key.Prop.GetValue));
        public SugarDeleteable<T> Deleteable<T>(object keysOrEntities) where T : class, new()
        {
            var items = keysOrEntities is System.Collections.IEnumerable list && keysOrEntities is not string
                ? list.Cast<object>() : new[] { keysOrEntities };
            return new SugarDeleteable<T>(this, items.Select(x => x is T e ? Table.Of(typeof(T)).Key.Prop.GetValue(e) : x));
        }
        public SugarStorageable<T> Storageable<T>(T entity) where T : class, new() => new SugarStorageable<T>(this, new List<T> { entity });
        public SugarStorageable<T> Storageable<T>(List<T> entities) where T : class, new() => new SugarStorageable<T>(this, entities);
        public SugarFastest<T> Fastest<T>() where T : class, new() => new SugarFastest<T>(this);
        public SugarNav<T> InsertNav<T>(T entity) where T : class, new() => new SugarNav<T>(this, entity, false);
        public SugarNav<T> UpdateNav<T>(T entity) where T : class, new() => new SugarNav<T>(this, entity, true);

        /// <summary>Connections are opened per operation, so there is nothing to release.</summary>
        public void Dispose() { }

        internal SqliteConnection Open()
        {
            var connection = new SqliteConnection(Config.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>Runs the work on one connection inside one transaction.</summary>
        internal int Write(Func<SqliteConnection, int> work)
        {
            using var connection = Open();
            using var transaction = connection.BeginTransaction();
            var count = work(connection);
            transaction.Commit();
            return count;
        }

        internal static SugarParameter[] P(params object[] values) => values.Select((v, i) => new SugarParameter("@p" + i, v)).ToArray();

        private SqliteCommand Command(SqliteConnection connection, string sql, SugarParameter[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var p in parameters ?? Array.Empty<SugarParameter>())
                command.Parameters.AddWithValue(p.ParameterName, p.Value switch { null => DBNull.Value, Enum e => Convert.ToInt64(e), var v => v });
            Aop.OnLogExecuting?.Invoke(sql, parameters);
            return command;
        }

        internal int Execute(SqliteConnection connection, string sql, SugarParameter[] parameters)
        {
            using var command = Command(connection, sql, parameters);
            return command.ExecuteNonQuery();
        }

        /// <summary>Reads rows into T, matching columns to writable properties by name.</summary>
        internal List<T> Read<T>(string sql, SugarParameter[] parameters, SqliteConnection connection = null)
        {
            var own = connection == null ? Open() : null;
            try
            {
                using var command = Command(connection ?? own, sql, parameters);
                using var reader = command.ExecuteReader();
                var props = Enumerable.Range(0, reader.FieldCount)
                    .Select(i => typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase))
                    .Select(p => p != null && p.CanWrite ? p : null).ToArray();
                var rows = new List<T>();
                while (reader.Read())
                {
                    var row = Activator.CreateInstance<T>();
                    for (var i = 0; i < props.Length; i++)
                        props[i]?.SetValue(row, FromDb(reader.GetValue(i), props[i].PropertyType));
                    rows.Add(row);
                }
                return rows;
            }
            finally { own?.Dispose(); }
        }

        internal List<T> Rows<T>(SqliteConnection connection = null) => Read<T>($"SELECT * FROM [{Table.Of(typeof(T)).Name}]", null, connection);

        private static object FromDb(object value, Type type)
        {
            var u = Nullable.GetUnderlyingType(type) ?? type;
            if (value is DBNull) return type.IsValueType && u == type ? Activator.CreateInstance(type) : null;
            return u.IsEnum ? Enum.ToObject(u, value) : Convert.ChangeType(value, u, CultureInfo.InvariantCulture);
        }

        private void Hook(Table table, object entity, DataFilterType type)
        {
            var hook = Aop.DataExecuting;
            if (hook == null) return;
            foreach (var c in table.Columns)
                hook(c.Prop.GetValue(entity), new DataFilterModel
                {
                    OperationType = type,
                    PropertyName = c.Prop.Name,
                    EntityValue = entity,
                    EntityColumnInfo = new EntityColumnInfo { IsPrimarykey = c.IsKey, PropertyInfo = c.Prop },
                });
        }

        internal int Insert(SqliteConnection connection, Type type, object entity)
        {
            var t = Table.Of(type);
            Hook(t, entity, DataFilterType.InsertByObject);
            // Every mapped column goes into the INSERT, the key included, with whatever value the
            // entity holds; SqlSugar instead leaves a column marked as identity out, so that the
            // database assigns it.
            var sql = $"INSERT INTO [{t.Name}] ({string.Join(",", t.Columns.Select(c => $"[{c.Name}]"))}) VALUES ({string.Join(",", t.Columns.Select((c, i) => "@p" + i))})";
            return Execute(connection, sql, P(t.Columns.Select(c => c.Prop.GetValue(entity)).ToArray()));
        }

        /// <summary>Writes every column but the key to the row of the entity's key, or to each row of the given keys.</summary>
        internal int Update(SqliteConnection connection, Type type, object entity, IEnumerable<object> keys = null)
        {
            var t = Table.Of(type);
            Hook(t, entity, DataFilterType.UpdateByObject);
            var set = t.Columns.Where(c => !c.IsKey).ToList();
            var sql = $"UPDATE [{t.Name}] SET {string.Join(",", set.Select((c, i) => $"[{c.Name}]=@p{i}"))} WHERE [{t.Key.Name}]=@p{set.Count}";
            return (keys ?? new[] { t.Key.Prop.GetValue(entity) })
                .Sum(k => Execute(connection, sql, P(set.Select(c => c.Prop.GetValue(entity)).Append(k).ToArray())));
        }

        internal int Delete(Type type, IEnumerable<object> keys)
        {
            var t = Table.Of(type);
            return Write(c => keys.Sum(k => Execute(c, $"DELETE FROM [{t.Name}] WHERE [{t.Key.Name}]=@p0", P(k))));
        }
    }

    /// <summary>The shared client: one per program, safe on any thread (each call has its own connection).</summary>
    public class SqlSugarScope : SqlSugarClient
    {
        public SqlSugarScope(ConnectionConfig config, Action<SqlSugarClient> configAction = null) : base(config, new AopProvider())
        {
            configAction?.Invoke(this);
        }
    }

    public class CodeFirstProvider
    {
        private readonly SqlSugarClient _db;
        private int _stringLength;
        internal CodeFirstProvider(SqlSugarClient db) => _db = db;

        /// <summary>The length of string columns whose attribute gives none.</summary>
        public CodeFirstProvider SetStringDefaultLength(int length)
        {
            _stringLength = length;
            return this;
        }

        /// <summary>Creates each type's table, or adds the columns an existing table lacks.</summary>
        public void InitTables(params Type[] types)
        {
            foreach (var type in types)
            {
                var t = Table.Of(type);
                _db.Write(c =>
                {
                    var existing = _db.Read<TableColumn>($"PRAGMA table_info([{t.Name}])", null, c).Select(x => x.Name).ToList();
                    if (existing.Count == 0)
                        return _db.Execute(c, $"CREATE TABLE [{t.Name}] ({string.Join(",", t.Columns.Select(x => Definition(x)))})", null);
                    foreach (var column in t.Columns.Where(x => !existing.Contains(x.Name, StringComparer.OrdinalIgnoreCase)))
                        _db.Execute(c, $"ALTER TABLE [{t.Name}] ADD COLUMN {Definition(column)}", null);
                    if (_db.Config.MoreSettings?.SqliteCodeFirstEnableDropColumn == true)
                        foreach (var name in existing.Where(x => !t.Columns.Any(y => y.Name.Equals(x, StringComparison.OrdinalIgnoreCase))))
                            _db.Execute(c, $"ALTER TABLE [{t.Name}] DROP COLUMN [{name}]", null);
                    return 0;
                });
            }
        }

        /// <summary>Columns take NULL (a NULL reads back as the property type's default).</summary>
        private string Definition(Column c)
        {
            var u = Nullable.GetUnderlyingType(c.Prop.PropertyType) ?? c.Prop.PropertyType;
            var length = c.Attr?.Length > 0 ? c.Attr.Length : _stringLength;
            var type = c.Attr?.ColumnDataType
                ?? (u == typeof(string) ? (length > 0 ? $"VARCHAR({length})" : "TEXT")
                : u == typeof(float) || u == typeof(double) || u == typeof(decimal) ? "REAL"
                : u == typeof(DateTime) ? "TEXT" : "INTEGER");
            var text = $"[{c.Name}] {type}";
            if (c.IsKey) text += " PRIMARY KEY";
            if (c.Attr?.DefaultValue != null) text += $" DEFAULT '{c.Attr.DefaultValue.Replace("'", "''")}'";
            return text;
        }

        private class TableColumn { public string Name { get; set; } }
    }

    public class DbMaintenanceProvider
    {
        private readonly SqlSugarClient _db;
        internal DbMaintenanceProvider(SqlSugarClient db) => _db = db;

        /// <summary>SQLite makes the file on first open.</summary>
        public bool CreateDatabase()
        {
            _db.Open().Dispose();
            return true;
        }
    }

    public class AdoProvider
    {
        private readonly SqlSugarClient _db;
        internal AdoProvider(SqlSugarClient db) => _db = db;
        public List<T> SqlQuery<T>(string sql, params SugarParameter[] parameters) => _db.Read<T>(sql, parameters);
        public int ExecuteCommand(string sql, params SugarParameter[] parameters) => _db.Write(c => _db.Execute(c, sql, parameters));
    }

    internal sealed class Column
    {
        public PropertyInfo Prop;
        public SugarColumnAttribute Attr;
        public string Name => Prop.Name;
        public bool IsKey => Attr?.IsPrimaryKey == true;
    }

    /// <summary>A type's table: its name from [SugarTable] or the class, its columns the public scalar properties.</summary>
    internal sealed class Table
    {
        private static readonly ConcurrentDictionary<Type, Table> Cache = new();
        public string Name;
        public List<Column> Columns;
        public Column Key => Columns.FirstOrDefault(c => c.IsKey) ?? throw new InvalidOperationException($"{Name} has no primary key");

        public static Table Of(Type type) => Cache.GetOrAdd(type, t => new Table
        {
            Name = t.GetCustomAttribute<SugarTableAttribute>()?.TableName ?? t.Name,
            Columns = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && IsScalar(p.PropertyType) && p.GetCustomAttribute<SugarColumnAttribute>()?.IsIgnore != true)
                .Select(p => new Column { Prop = p, Attr = p.GetCustomAttribute<SugarColumnAttribute>() }).ToList(),
        });

        private static bool IsScalar(Type type)
        {
            var u = Nullable.GetUnderlyingType(type) ?? type;
            return u.IsPrimitive || u.IsEnum || u == typeof(string) || u == typeof(DateTime) || u == typeof(decimal);
        }

        /// <summary>Two key values are the same once the second is turned into the first's type (an int foreign key against a long key).</summary>
        public static bool Same(object a, object b) => a != null && b != null && Equals(a, Convert.ChangeType(b, a.GetType(), CultureInfo.InvariantCulture));
    }
}
