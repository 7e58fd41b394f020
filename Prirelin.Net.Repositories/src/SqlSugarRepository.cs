/*
 * Implements the generic repository contract for any entity class on top of a SqlSugar client,
 * turning each call into one query, delete, insert, update or raw SQL command built from that
 * client. Every data method goes through the single client handed to the constructor, and
 * disposing the repository disposes that client, so the repository owns it. Sorting strings from
 * callers pass through one validator that accepts only a dotted column name before an ASC or DESC
 * suffix is appended. Paged methods fetch the page and the total row count in one call and wrap
 * both in a PageInfo together with the requested index and size.
 */
using System.Linq.Expressions;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Prirelin.Net.Repositories
{
    /// <summary>
    /// TEntity must be a class with a parameterless constructor, which SqlSugar needs to build
    /// entities from result rows.
    /// </summary>
    public class SqlSugarRepository<TEntity> : IRepository<TEntity>, IDisposable where TEntity : class, new()
    {
        /// <summary>
        /// Accepts only letters, digits, underscores and dots, with at least one character, so
        /// "Name" or "t.Name" pass while anything with spaces, commas or semicolons is rejected
        /// before it reaches ORDER BY.
        /// </summary>
        private static readonly Regex SortingPattern = new Regex(@"^[\w.]+$", RegexOptions.Compiled);

        private readonly ISqlSugarClient _db;
        /// <summary>
        /// Guards Dispose against running its cleanup twice.
        /// </summary>
        private bool _disposed;

        public SqlSugarRepository(ISqlSugarClient sqlSugarClient)
        {
            _db = sqlSugarClient;
        }

        public TContext GetDbContext<TContext>()
        {
            // Direct cast of the client, so asking for a type the client does not implement throws
            // InvalidCastException.
            return (TContext)_db;
        }

        public ISqlSugarClient GetDb()
        {
            return _db;
        }

        public Task<bool> DeleteAsync(TEntity entity, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            // Deletes by the entity's primary key and reports true only when at least one row was
            // affected.
            return _db.Deleteable<TEntity>(entity).ExecuteCommandHasChangeAsync();
        }

        public Task<bool> DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            return _db.Deleteable<TEntity>().Where(predicate).ExecuteCommandHasChangeAsync();
        }

        public Task<bool> DeleteAsync<TKey>(TKey key, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // In(key) matches the primary key column, so this deletes at most the row with that
            // key.
            return _db.Deleteable<TEntity>().In(key).ExecuteCommandHasChangeAsync();
        }
        
        public Task<bool> DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            return _db.Deleteable<TEntity>(entities.ToList()).ExecuteCommandHasChangeAsync();
        }

        public Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default)
        {
            return _db.Queryable<TEntity>().Where(predicate).FirstAsync();
        }

        public Task<TEntity> FindDescAsync(Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> orderDescExp, CancellationToken cancellationToken = default)
        {
            // Sorting descending before taking the first row returns the match with the largest
            // value of orderDescExp.
            return _db.Queryable<TEntity>().Where(predicate).OrderByDescending(orderDescExp).FirstAsync();
        }

        public Task<TEntity> FindByKeyAsync<TKey>(TKey key, CancellationToken cancellationToken = default)
        {
            // InSingleAsync looks the row up by primary key rather than by a predicate.
            return _db.Queryable<TEntity>().InSingleAsync(key);
        }

        public Task<bool> IsExist<TKey>(TKey key)
        {
            // Blocks until the key lookup finishes, then wraps whether a row came back into an
            // already completed task.
            return Task.FromResult(_db.Queryable<TEntity>().InSingleAsync(key).Result != null);
        }

        public Task<TEntity> GetAsync(
            Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            return _db.Queryable<TEntity>().Where(predicate).FirstAsync();
        }

        public Task<int> GetCountAsync(CancellationToken cancellationToken = default)
        {
            return _db.Queryable<TEntity>().CountAsync();
        }

        public Task<int> GetCountAsync(Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default)
        {
            return _db.Queryable<TEntity>().Where(predicate).CountAsync();
        }

        public Task<List<TEntity>> GetListAsync(CancellationToken cancellationToken = default)
        {
            return _db.Queryable<TEntity>().ToListAsync();
        }

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default)
        {
            return _db.Queryable<TEntity>().Where(predicate).ToListAsync();
        }

        public Task<List<TEntity>> GetPagedListAsync(long skipCount, long maxResultCount, string sorting,
            bool isDesc = false, CancellationToken cancellationToken = default)
        {
            // The long arguments are cast to int without a checked context, so values above
            // int.MaxValue wrap instead of throwing.
            return _db.Queryable<TEntity>().OrderBy(BuildSorting(sorting, isDesc))
                .Skip((int)skipCount).Take((int)maxResultCount).ToListAsync();
        }

        public async Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize, Expression<Func<TEntity,object>> predicate,
            bool isDesc = false, CancellationToken cancellationToken = default)
        {
            PageInfo<List<TEntity>> pageInfo = new PageInfo<List<TEntity>>();
            
            // RefAsync lets the awaited paging call write the total row count back into this
            // variable.
            RefAsync<int> totalCount = 0;
            // The expression here chooses the sort column rather than filtering, so this pages
            // over the whole table.
            pageInfo.Data = await _db.Queryable<TEntity>().OrderBy(predicate, isDesc ? OrderByType.Desc : OrderByType.Asc).ToPageListAsync((int)pageIndex, (int)pageSize,totalCount);
            // Total counts all rows the query matches, not only the ones on this page.
            pageInfo.Total = totalCount.Value;
            pageInfo.PageIndex = pageIndex;
            pageInfo.PageSize = pageSize;

            return pageInfo;
        }

        public async Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize, Expression<Func<TEntity,bool>> predicate, string sorting,
            bool isDesc = false, CancellationToken cancellationToken = default)
        {
            PageInfo<List<TEntity>> pageInfo = new PageInfo<List<TEntity>>();
            
            RefAsync<int> totalCount = 0;
            // The filter is applied before sorting and paging, so Total counts only rows that
            // satisfy the predicate.
            pageInfo.Data = await _db.Queryable<TEntity>().Where(predicate).OrderBy(BuildSorting(sorting, isDesc)).ToPageListAsync((int)pageIndex, (int)pageSize, totalCount);
            pageInfo.Total = totalCount.Value;
            pageInfo.PageIndex = pageIndex;
            pageInfo.PageSize = pageSize;

            return pageInfo;
        }

        public async Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize, string sorting, bool isDesc = false, CancellationToken cancellationToken = default)
        {
            PageInfo<List<TEntity>> pageInfo = new PageInfo<List<TEntity>>();
            
            RefAsync<int> totalCount = 0;
            pageInfo.Data = await _db.Queryable<TEntity>().OrderBy(BuildSorting(sorting, isDesc)).ToPageListAsync((int)pageIndex, (int)pageSize, totalCount);
            pageInfo.Total = totalCount.Value;
            pageInfo.PageIndex = pageIndex;
            pageInfo.PageSize = pageSize;

            return pageInfo;
        }

        public Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            // Returns the entity as SqlSugar hands it back after the insert instead of an affected
            // row count.
            return _db.Insertable<TEntity>(entity).ExecuteReturnEntityAsync();
        }

        public async Task<int> InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            try
            {
                int count = 0 ;

                // Batches below 500 use a normal parameterized insert; for example 499 entities go
                // here while 500 go to the bulk copy branch. The sequence is enumerated once for
                // Count and again for ToList.
                if (entities.Count() < 500)
                {
                    count = await _db.Insertable<TEntity>(entities.ToList()).ExecuteCommandAsync();
                }
                else
                {
                    // Bulk copy writes the rows in chunks of up to 100000 per page.
                    count = await _db.Fastest<TEntity>().PageSize(100000)
                        .BulkCopyAsync(entities.ToList());
                }
                return count;
            }
            catch (System.Exception ex)
            {
                throw ex ?? new Exception("批量保存数据出错");
            }
        }

        public Task<int> InsertOrUpdateAsync(TEntity entity, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            // Storageable decides per entity whether it is inserted or updated, and the result is
            // the number of affected rows.
            return _db.Storageable<TEntity>(entity).ExecuteCommandAsync();
        }

        public Task<int> InsertOrUpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            return _db.Storageable<TEntity>(entities.ToList()).ExecuteCommandAsync();
        }

        public Task<bool> UpdateAsync(TEntity entity, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            return _db.Updateable<TEntity>(entity).ExecuteCommandHasChangeAsync();
        }

        public Task<bool> UpdateAsync(TEntity entity, Expression<Func<TEntity, bool>> predicate, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            // Writes the entity's values only into rows matching the predicate, and returns true
            // when any row changed.
            return _db.Updateable<TEntity>(entity).Where(predicate).ExecuteCommandHasChangeAsync();
        }

        public Task<int> UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            // Uses the bulk path for every batch size, unlike InsertManyAsync, which switches on
            // count.
            return _db.Fastest<TEntity>().BulkUpdateAsync(entities.ToList());
        }

        public List<TEntity> ExcuteQuery(string sql, SugarParameter[] parameters)
        {
            // The SQL text runs as given; values are bound through the SugarParameter array and
            // each result row is mapped onto TEntity.
            return _db.Ado.SqlQuery<TEntity>(sql, parameters);
        }

        public int Excute(string sql, SugarParameter[] parameters)
        {
            return _db.Ado.ExecuteCommand(sql, parameters);
        }

        private static string BuildSorting(string sorting, bool isDesc)
        {
            // A null or empty column name fails here as well, since the pattern needs at least one
            // character.
            if (sorting == null || !SortingPattern.IsMatch(sorting))
            {
                throw new ArgumentException("Invalid sorting column.", nameof(sorting));
            }
            // For example "Name" with isDesc true becomes "Name DESC", and with isDesc false "Name
            // ASC".
            return sorting + (isDesc ? " DESC" : " ASC");
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // The client was received through the constructor but is disposed here, so
                    // callers must not keep using it after disposing the repository.
                    _db?.Dispose();
                }

                // The flag is set even when disposing is false, so a later call with true no
                // longer disposes the client.
                _disposed = true;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            Dispose(disposing: true);
            // Follows the standard dispose pattern by telling the garbage collector that this
            // instance needs no finalization.
            GC.SuppressFinalize(this);
        }
    }
}
