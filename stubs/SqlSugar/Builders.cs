// Stand-in for SqlSugar (served by no registry), written from the repo's callers: inserts, updates,
// deletes, insert-or-update, bulk writes and saving an entity with its child lists. Each runs as SQL
// with parameters inside one transaction; rows chosen by a condition are found in memory first.
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    public class SugarInsertable<T> where T : class, new()
    {
        private readonly SqlSugarClient _db;
        private readonly List<T> _entities;
        internal SugarInsertable(SqlSugarClient db, List<T> entities) { _db = db; _entities = entities; }

        public int ExecuteCommand() => _db.Write(c => _entities.Sum(e => _db.Insert(c, typeof(T), e)));
        public Task<int> ExecuteCommandAsync() => Task.FromResult(ExecuteCommand());

        /// <summary>The entity as stored, with the key and the values the Aop hook gave it.</summary>
        public T ExecuteReturnEntity() => ExecuteCommand() > 0 ? _entities[0] : null;
        public Task<T> ExecuteReturnEntityAsync() => Task.FromResult(ExecuteReturnEntity());
    }

    public class SugarUpdateable<T> where T : class, new()
    {
        private readonly SqlSugarClient _db;
        private readonly List<T> _entities;
        private Expression<Func<T, T>> _columns;
        private Func<T, bool> _where;
        internal SugarUpdateable(SqlSugarClient db, List<T> entities) { _db = db; _entities = entities; }

        /// <summary>Only the members set in it => new T { A = ..., B = ... }, evaluated for each row.</summary>
        public SugarUpdateable<T> SetColumns(Expression<Func<T, T>> columns)
        {
            _columns = columns;
            return this;
        }

        /// <summary>The rows to write; without it, each entity's own row.</summary>
        public SugarUpdateable<T> Where(Expression<Func<T, bool>> predicate)
        {
            _where = SugarQueryable<T>.Safe(predicate);
            return this;
        }

        public int ExecuteCommand()
        {
            var t = Table.Of(typeof(T));
            var rows = _where == null ? null : _db.Rows<T>().Where(_where).ToList();
            if (_columns == null)
                return _db.Write(c => _entities.Sum(e => _db.Update(c, typeof(T), e, rows?.Select(t.Key.Prop.GetValue).ToList())));
            var sets = ((MemberInitExpression)_columns.Body).Bindings.Cast<MemberAssignment>()
                .Select(b => (b.Member.Name, Value: Expression.Lambda(b.Expression, _columns.Parameters).Compile())).ToList();
            var sql = $"UPDATE [{t.Name}] SET {string.Join(",", sets.Select((s, i) => $"[{s.Name}]=@p{i}"))} WHERE [{t.Key.Name}]=@p{sets.Count}";
            return _db.Write(c => (rows ?? new List<T>()).Sum(r =>
                _db.Execute(c, sql, SqlSugarClient.P(sets.Select(s => s.Value.DynamicInvoke(r)).Append(t.Key.Prop.GetValue(r)).ToArray()))));
        }

        public Task<int> ExecuteCommandAsync() => Task.FromResult(ExecuteCommand());
        public Task<bool> ExecuteCommandHasChangeAsync() => Task.FromResult(ExecuteCommand() > 0);
    }

    public class SugarDeleteable<T> where T : class, new()
    {
        private readonly SqlSugarClient _db;
        private readonly List<object> _keys;
        private Func<T, bool> _where;
        internal SugarDeleteable(SqlSugarClient db, IEnumerable<object> keys) { _db = db; _keys = keys.ToList(); }

        public SugarDeleteable<T> Where(Expression<Func<T, bool>> predicate)
        {
            _where = SugarQueryable<T>.Safe(predicate);
            return this;
        }

        public SugarDeleteable<T> In(object key)
        {
            _keys.Add(key);
            return this;
        }

        /// <summary>The rows whose field holds one of the values the query gives (a sub-query).</summary>
        public SugarDeleteable<T> In<TValue>(Expression<Func<T, object>> field, SugarQueryable<TValue> values)
        {
            var f = field.Compile();
            var set = new HashSet<object>(values.ToList().Cast<object>());
            _where = r => set.Contains(f(r));
            return this;
        }

        public int ExecuteCommand()
        {
            var key = Table.Of(typeof(T)).Key.Prop;
            return _db.Delete(typeof(T), _where == null ? _keys : _db.Rows<T>().Where(_where).Select(key.GetValue).ToList());
        }

        public Task<bool> ExecuteCommandHasChangeAsync() => Task.FromResult(ExecuteCommand() > 0);
    }

    /// <summary>Insert-or-update: an entity whose key a row already holds updates that row, any other is inserted.</summary>
    public class SugarStorageable<T> where T : class, new()
    {
        private readonly SqlSugarClient _db;
        private readonly List<T> _entities;
        internal SugarStorageable(SqlSugarClient db, List<T> entities) { _db = db; _entities = entities; }

        public Task<int> ExecuteCommandAsync()
        {
            var key = Table.Of(typeof(T)).Key.Prop;
            var stored = new HashSet<object>(_db.Rows<T>().Select(key.GetValue));
            return Task.FromResult(_db.Write(c => _entities.Sum(e =>
                stored.Contains(key.GetValue(e)) ? _db.Update(c, typeof(T), e) : _db.Insert(c, typeof(T), e))));
        }
    }

    /// <summary>Bulk writes: the same inserts and updates, in one transaction.</summary>
    public class SugarFastest<T> where T : class, new()
    {
        private readonly SqlSugarClient _db;
        internal SugarFastest(SqlSugarClient db) => _db = db;
        public SugarFastest<T> PageSize(int size) => this;
        public Task<int> BulkCopyAsync(List<T> entities) => _db.Insertable(entities).ExecuteCommandAsync();
        public Task<int> BulkUpdateAsync(List<T> entities) => _db.Updateable(entities).ExecuteCommandAsync();
    }

    /// <summary>
    /// An entity saved with the child lists named by Include. On insert the children are stored as new
    /// rows of the new entity; on update they are inserted or updated, and its rows no longer listed are deleted.
    /// </summary>
    public class SugarNav<T> where T : class, new()
    {
        private readonly SqlSugarClient _db;
        private readonly T _entity;
        private readonly bool _update;
        private readonly List<Func<Microsoft.Data.Sqlite.SqliteConnection, int>> _children = new();
        internal SugarNav(SqlSugarClient db, T entity, bool update) { _db = db; _entity = entity; _update = update; }

        public SugarNav<T> Include<TChild>(Expression<Func<T, List<TChild>>> children) where TChild : class, new()
        {
            var nav = (PropertyInfo)((MemberExpression)children.Body).Member;
            var foreignKey = typeof(TChild).GetProperty(nav.GetCustomAttribute<NavigateAttribute>().Name);
            var childKey = Table.Of(typeof(TChild)).Key.Prop;
            _children.Add(c =>
            {
                var key = Table.Of(typeof(T)).Key.Prop.GetValue(_entity);
                var list = (List<TChild>)nav.GetValue(_entity) ?? new List<TChild>();
                var stored = _update ? _db.Rows<TChild>(c).Where(x => Table.Same(key, foreignKey.GetValue(x))).Select(childKey.GetValue).ToList() : new List<object>();
                var kept = list.Select(childKey.GetValue).ToList();
                var count = stored.Where(k => !kept.Contains(k)).Sum(k => _db.Execute(c, $"DELETE FROM [{Table.Of(typeof(TChild)).Name}] WHERE [{childKey.Name}]=@p0", SqlSugarClient.P(k)));
                foreach (var child in list)
                {
                    foreignKey.SetValue(child, Convert.ChangeType(key, Nullable.GetUnderlyingType(foreignKey.PropertyType) ?? foreignKey.PropertyType));
                    if (!_update) childKey.SetValue(child, childKey.PropertyType.IsValueType ? Activator.CreateInstance(childKey.PropertyType) : null);
                    count += stored.Contains(childKey.GetValue(child)) ? _db.Update(c, typeof(TChild), child) : _db.Insert(c, typeof(TChild), child);
                }
                return count;
            });
            return this;
        }

        private int Save() => _db.Write(c =>
            (_update ? _db.Update(c, typeof(T), _entity) : _db.Insert(c, typeof(T), _entity)) + _children.Sum(child => child(c)));

        public T ExecuteReturnEntity() => Save() > 0 ? _entity : null;
        public bool ExecuteCommand() => Save() > 0;
    }
}
