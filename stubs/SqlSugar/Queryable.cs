// Stand-in for SqlSugar (served by no registry), written from the repo's callers: queries. The table's
// rows are read and the calls are applied in memory in the order made (Where, OrderBy, Skip, Take, ...).
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    public class SugarQueryable<T>
    {
        private readonly SqlSugarClient _db;
        private readonly Func<IEnumerable<T>> _source;
        private readonly List<Func<IEnumerable<T>, IEnumerable<T>>> _steps = new();
        private readonly List<Action<List<T>>> _includes = new();

        internal SugarQueryable(SqlSugarClient db, Func<IEnumerable<T>> source)
        {
            _db = db;
            _source = source;
        }

        /// <summary>A condition that meets a null member is false for that row, as in SQL.</summary>
        internal static Func<TRow, bool> Safe<TRow>(Expression<Func<TRow, bool>> predicate)
        {
            var f = predicate.Compile();
            // In this stub the condition runs in memory, where a NullReferenceException counts as
            // false; SqlSugar instead translates it to SQL that the database evaluates.
            return row => { try { return f(row); } catch (NullReferenceException) { return false; } };
        }

        private SugarQueryable<T> Step(Func<IEnumerable<T>, IEnumerable<T>> step)
        {
            _steps.Add(step);
            return this;
        }

        public SugarQueryable<T> Where(Expression<Func<T, bool>> predicate)
        {
            var f = Safe(predicate);
            return Step(q => q.Where(f));
        }

        public SugarQueryable<T> WhereIF(bool condition, Expression<Func<T, bool>> predicate) => condition ? Where(predicate) : this;

        /// <summary>"Column", "Column ASC" or "Column DESC".</summary>
        public SugarQueryable<T> OrderBy(string orderBy)
        {
            var parts = orderBy.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var prop = typeof(T).GetProperty(parts[0].Split('.').Last(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                ?? throw new ArgumentException($"no column {parts[0]}", nameof(orderBy));
            var desc = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
            // This stub parses the string into one property and sorts in memory; SqlSugar puts the
            // text into the SQL ORDER BY.
            return Step(q => desc ? q.OrderByDescending(r => prop.GetValue(r)) : q.OrderBy(r => prop.GetValue(r)));
        }

        public SugarQueryable<T> OrderBy(Expression<Func<T, object>> key, OrderByType type = OrderByType.Asc)
        {
            var f = key.Compile();
            return Step(q => type == OrderByType.Desc ? q.OrderByDescending(f) : q.OrderBy(f));
        }

        public SugarQueryable<T> OrderByDescending(Expression<Func<T, object>> key) => OrderBy(key, OrderByType.Desc);
        public SugarQueryable<T> Skip(int count) => Step(q => q.Skip(count));
        public SugarQueryable<T> Take(int count) => Step(q => q.Take(count));

        public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> selector)
        {
            var f = selector.Compile();
            return new SugarQueryable<TResult>(_db, () => Run().Select(f));
        }

        /// <summary>
        /// Fills a child list marked [Navigate] with the child rows whose foreign key holds the row's key;
        /// written as x => x.Children.Where(p).ToList(), only the children meeting p.
        /// </summary>
        public SugarQueryable<T> Includes<TChild>(Expression<Func<T, List<TChild>>> children) where TChild : class, new()
        {
            var body = children.Body;
            Func<TChild, bool> filter = _ => true;
            if (body is MethodCallExpression { Method.Name: "ToList" } toList) body = toList.Arguments[0];
            if (body is MethodCallExpression { Method.Name: "Where" } where)
            {
                var f = (Func<TChild, bool>)((LambdaExpression)where.Arguments[1]).Compile();
                filter = c => { try { return f(c); } catch (NullReferenceException) { return false; } };
                body = where.Arguments[0];
            }
            var nav = (PropertyInfo)((MemberExpression)body).Member;
            var foreignKey = typeof(TChild).GetProperty(nav.GetCustomAttribute<NavigateAttribute>().Name);
            var key = Table.Of(typeof(T)).Key.Prop;
            _includes.Add(rows =>
            {
                var all = _db.Rows<TChild>().Where(filter).ToList();
                foreach (var row in rows)
                    nav.SetValue(row, all.Where(c => Table.Same(key.GetValue(row), foreignKey.GetValue(c))).ToList());
            });
            return this;
        }

        private IEnumerable<T> Run() => _steps.Aggregate(_source(), (q, step) => step(q));

        private List<T> Fetch(IEnumerable<T> rows)
        {
            var list = rows.ToList();
            foreach (var include in _includes) include(list);
            return list;
        }

        public List<T> ToList() => Fetch(Run());
        /// <summary>
        /// In this stub the query runs synchronously and returns an already finished task, unlike
        /// SqlSugar, whose async methods query the database asynchronously.
        /// </summary>
        public Task<List<T>> ToListAsync() => Task.FromResult(ToList());
        public T First() => Fetch(Run().Take(1)).FirstOrDefault();
        public T First(Expression<Func<T, bool>> predicate) => Where(predicate).First();
        public Task<T> FirstAsync() => Task.FromResult(First());
        public Task<T> FirstAsync(Expression<Func<T, bool>> predicate) => Task.FromResult(First(predicate));
        public int Count() => Run().Count();
        public Task<int> CountAsync() => Task.FromResult(Count());

        /// <summary>The row whose primary key is the value, or null.</summary>
        public Task<T> InSingleAsync(object key)
        {
            var prop = Table.Of(typeof(T)).Key.Prop;
            return Task.FromResult(Fetch(Run().Where(r => Table.Same(prop.GetValue(r), key)).Take(1)).FirstOrDefault());
        }

        /// <summary>Page pageIndex (from 1) of pageSize rows; total gets the count of all rows that meet the conditions.</summary>
        public Task<List<T>> ToPageListAsync(int pageIndex, int pageSize, RefAsync<int> total)
        {
            var all = Run().ToList();
            total.Value = all.Count;
            return Task.FromResult(Fetch(all.Skip((pageIndex - 1) * pageSize).Take(pageSize)));
        }
    }
}
