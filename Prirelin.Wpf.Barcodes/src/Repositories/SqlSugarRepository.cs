/*
 * Generic data access over a SqlSugar client for any entity class with a parameterless
 * constructor, covering delete, query, paging, insert, upsert, update and raw SQL. The constructor
 * registers a data-executing hook on the injected client that stamps CreateTime and EditTime
 * before object inserts and EditTime before object updates. Each data method runs its statement on
 * a fresh CopyNew copy of that client and returns the library's task or result directly. Paging
 * methods fill a PageInfo with the page rows and the total row count from one paged query.
 * Disposing the repository disposes the injected client.
 */
using System.Linq.Expressions;
using Prirelin.Wpf.Barcodes.ResultHelpers;
using SqlSugar;

namespace Prirelin.Wpf.Barcodes.Repositories
{
    /// <summary>
    /// The new() constraint lets SqlSugar create a TEntity for each row it reads back.
    /// </summary>
    public class SqlSugarRepository<TEntity> : IRepository<TEntity>, IDisposable where TEntity : class, new()
    {
        /// <summary>
        /// Client passed to the constructor; the data methods take a CopyNew copy of it on each
        /// call, and Dispose disposes this instance.
        /// </summary>
        private readonly ISqlSugarClient _db;

        /// <summary>
        /// Set on the first Dispose so later calls do nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Registers the timestamp hook once on the injected client; because Dispose disposes that
        /// client, the repository takes over its lifetime.
        /// </summary>
        public SqlSugarRepository(ISqlSugarClient sqlSugarClient)
        {
            this._db = sqlSugarClient;
            _db.Aop.OnLogExecuting = (s, p) => {
            };
            // SqlSugar calls this handler for each column of each entity being written, passing
            // the operation type and property name, so the checks below pick single columns by
            // name; properties with other names keep their value.
            _db.Aop.DataExecuting = (oldValue, entityInfo) =>
            {
                // On an object insert both stamps are set, so a new row starts with CreateTime
                // equal to EditTime.
                if (entityInfo.OperationType == DataFilterType.InsertByObject)
                {
                    // 插入操作
                    if (entityInfo.PropertyName == "CreateTime")
                    {
                        // Formatting to whole seconds and parsing back drops the fraction: a clock
                        // reading of 14:03:27.845 is stored as 14:03:27 on the same day.
                        entityInfo.SetValue(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                    }

                    if (entityInfo.PropertyName == "EditTime")
                    {
                        entityInfo.SetValue(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                    }
                }
                // On an object update only EditTime is stamped; CreateTime keeps whatever value
                // the entity already carries.
                if (entityInfo.OperationType == DataFilterType.UpdateByObject)
                {
                    //修改操作
                    if (entityInfo.PropertyName == "EditTime")
                    {
                        entityInfo.SetValue(Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
                    }
                }
            };
        }

        /// <summary>
        /// 获取最原始的client
        /// </summary>
        public TContext GetDbContext<TContext>()
        {
            // The cast is to whatever type the caller names and fails at run time when _db is not
            // of that type.
            return (TContext)_db;
        }

        /// <summary>
        /// Returns a new copy rather than the injected client, so statements the caller runs go
        /// through their own client instance.
        /// </summary>
        public ISqlSugarClient GetDb()
        {
            return _db.CopyNew();
        }


        #region 删
        /// <summary>
        /// 删除指定实体对象
        /// </summary>
        /// <param name="entity">要删除的实体对象</param>
        /// <param name="autoSave">是否立即保存，删除后立即提交改变</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<bool> DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Deletes by the entity's primary key; the result is true when at least one row was
            // removed, false when none matched.
            return _db.CopyNew().Deleteable<TEntity>(entity).ExecuteCommandHasChangeAsync();
        }
        /// <summary>
        /// 删除满足条件的实体
        /// </summary>
        /// <param name="predicate">查询条件谓语表达式</param>
        /// <param name="autoSave">是否立即保存，删除后立即提交改变</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<bool> DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // The expression becomes a WHERE clause and every matching row is removed; true if any
            // row went.
            return _db.CopyNew().Deleteable<TEntity>().Where(predicate).ExecuteCommandHasChangeAsync();
        }
        /// <summary>
        /// 根据主键删除指定实体
        /// </summary>
        /// <param name="key">实体主键</param>
        /// <param name="autoSave">是否立即保存，删除后立即提交改变</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<bool> DeleteAsync<TKey>(TKey key, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // In(key) matches the key against the primary key column, so a key with no row yields
            // false.
            return _db.CopyNew().Deleteable<TEntity>().In(key).ExecuteCommandHasChangeAsync();
        }

        /// <summary>
        /// 批量删除指定实体对象
        /// </summary>
        /// <param name="entities">要删除的实体对象</param>
        /// <param name="autoSave">是否立即保存，删除后立即提交改变</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<bool> DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Entities are matched by their primary keys; true when at least one row was removed.
            return _db.CopyNew().Deleteable<TEntity>(entities).ExecuteCommandHasChangeAsync();
        }
        #endregion


        #region 查
        /// <summary>
        /// 查询满足条件的第一个实体且没有加载跟踪
        /// </summary>
        /// <param name="predicate">查询条件谓语表达式</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            // FirstAsync gives the first matching row in the order the database returns, or null
            // when nothing matches.
            return _db.CopyNew().Queryable<TEntity>().Where(predicate).FirstAsync();
        }

        /// <summary>
        /// 查询满足条件的第一个实体且没有加载跟踪
        /// </summary>
        /// <param name="predicate">查询条件谓语表达式</param>
        /// <param name="orderDescExp">降序排序表达式</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<TEntity> FindDescAsync(Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> orderDescExp, CancellationToken cancellationToken = default)
        {
            // Sorting descending before taking the first row returns the row with the largest
            // orderDescExp value, for example the newest record when ordering by a time column.
            return _db.CopyNew().Queryable<TEntity>().Where(predicate).OrderByDescending(orderDescExp).FirstAsync();
        }

        /// <summary>
        /// 根据主键查询指定实体且没有加载跟踪
        /// </summary>
        /// <param name="key">实体主键</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<TEntity> FindByKeyAsync<TKey>(TKey key, CancellationToken cancellationToken = default)
        {           
            // InSingleAsync looks the key up in the primary key column and gives null when no row
            // has it.
            return _db.CopyNew().Queryable<TEntity>().InSingleAsync(key);
        }

        public Task<bool> IsExist<TKey>(TKey key)
        {
            // Runs the same primary key lookup and turns a found row into true and a missing one
            // into false; the returned task is already complete.
            return Task.FromResult(_db.CopyNew().Queryable<TEntity>().InSingleAsync(key).Result != null);
        }

        /// <summary>
        /// 根据条件获取单个实体
        /// </summary>
        /// <param name="predicate">查询条件谓语表达式</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            // Same query as FindAsync: the first matching row, or null.
            return _db.CopyNew().Queryable<TEntity>().Where(predicate).FirstAsync();
        }

        /// <summary>
        /// 获取实体总数量
        /// </summary>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<int> GetCountAsync(CancellationToken cancellationToken = default)
        {
            // Counts every row of the entity's table.
            return _db.CopyNew().Queryable<TEntity>().CountAsync();
        }

        /// <summary>
        /// 根据条件获取实体总数量
        /// </summary>
        /// <param name="predicate">查询条件谓语表达式</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<int> GetCountAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            // Counts only rows that satisfy the predicate.
            return _db.CopyNew().Queryable<TEntity>().Where(predicate).CountAsync();
        }

        /// <summary>
        /// 获取所有实体列表
        /// </summary>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<List<TEntity>> GetListAsync(CancellationToken cancellationToken = default)
        {
            // Loads the whole table into memory.
            return _db.CopyNew().Queryable<TEntity>().ToListAsync();
        }

        /// <summary>
        /// 根据条件获取实体列表
        /// </summary>
        /// <param name="predicate">查询条件谓语表达式</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        {
            // Loads every row that satisfies the predicate.
            return _db.CopyNew().Queryable<TEntity>().Where(predicate).ToListAsync();
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="skipCount">要跳过的实体数量</param>
        /// <param name="maxResultCount">要返回的最大实体数量</param>
        /// <param name="sorting">排序字段</param>
        /// <param name="isDesc">是否降序</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<List<TEntity>> GetPagedListAsync(long skipCount, long maxResultCount, string sorting, bool isDesc = false,
            CancellationToken cancellationToken = default)
        {
            // The order clause is built as text: sorting "Id" with isDesc true gives "Id DESC".
            // With skipCount 20 and maxResultCount 10 the call returns rows 21 to 30 in that
            // order.
            return _db.CopyNew().Queryable<TEntity>().OrderBy(sorting + (isDesc ? " DESC" : " ASC"))
                .Skip((int)skipCount).Take((int)maxResultCount).ToListAsync();
        }


        /// <summary>
        /// 分页数据列表查询
        /// </summary>
        /// <param name="pageIndex">当前索引</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="predicate">排序表达式</param>
        /// <param name="isDesc">是否降序</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public async Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize,
            Expression<Func<TEntity, object>> predicate,bool isDesc = false, CancellationToken cancellationToken = default)
        {
            var pageInfo = new PageInfo<List<TEntity>>();
            // RefAsync lets the async paging call hand back the total row count, which an out
            // parameter cannot do in an async method.
            RefAsync<int> totalCount = 0;
            // ToPageListAsync counts pages from 1: pageIndex 2 with pageSize 20 returns rows 21 to
            // 40, while totalCount receives the full count, for example 95, which a caller can
            // turn into 5 pages.
            var query =await _db.CopyNew().Queryable<TEntity>().OrderBy(predicate , isDesc ? OrderByType.Desc : OrderByType.Asc).ToPageListAsync((int)pageIndex, (int)pageSize, totalCount);
            pageInfo.Data = query;
            // Total comes from the count query, not from Data.Count, which is at most pageSize.
            pageInfo.Total = totalCount.Value;
            pageInfo.PageIndex = pageIndex;
            pageInfo.PageSize = pageSize;
            return pageInfo;
        }

        /// <summary>
        /// 分页数据列表查询
        /// </summary>
        /// <param name="pageIndex">当前索引</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="predicate">查询条件谓语表达式</param>
        /// <param name="sorting">排序字段</param>
        /// <param name="isDesc">是否降序</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public async Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize,
            Expression<Func<TEntity, bool>> predicate, string sorting, bool isDesc = false, CancellationToken cancellationToken = default)
        {
            var pageInfo = new PageInfo<List<TEntity>>();
            RefAsync<int> totalCount = 0;
            // Filtering comes before ordering and paging, so Total counts only rows that satisfy
            // the predicate.
            var query = await _db.CopyNew().Queryable<TEntity>().Where(predicate).OrderBy(sorting + (isDesc ? " DESC" : " ASC"))
                .ToPageListAsync((int)pageIndex, (int)pageSize, totalCount);
            pageInfo.Data = query;
            pageInfo.Total = totalCount.Value;
            pageInfo.PageIndex = pageIndex;
            pageInfo.PageSize = pageSize;
            return pageInfo;
        }

        /// <summary>
        /// 分页数据列表查询
        /// </summary>
        /// <param name="pageIndex">当前索引</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="sorting">排序字段</param>
        /// <param name="isDesc">是否降序</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public async Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize,string sorting, bool isDesc = false, CancellationToken cancellationToken = default)
        {
            var pageInfo = new PageInfo<List<TEntity>>();
            RefAsync<int> totalCount = 0;
            // Same paging without a filter; Total is the row count of the whole table.
            var query = await _db.CopyNew().Queryable<TEntity>().OrderBy(sorting + (isDesc ? " DESC" : " ASC"))
                .ToPageListAsync((int)pageIndex, (int)pageSize, totalCount);
            pageInfo.Data = query;
            pageInfo.Total = totalCount.Value;
            pageInfo.PageIndex = pageIndex;
            pageInfo.PageSize = pageSize;
            return pageInfo;
        }

        #endregion


        #region 增
        /// <summary>
        /// 插入实体
        /// </summary>
        /// <param name="entity">要插入的实体对象</param>
        /// <param name="autoSave">是否立即保存，插入后立即提交改变</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // ExecuteReturnEntityAsync returns the inserted entity with a database-generated
            // identity key filled in where the entity has one.
            return _db.CopyNew().Insertable<TEntity>(entity).ExecuteReturnEntityAsync();        
        }

        /// <summary>
        /// 批量插入实体
        /// </summary>
        /// <param name="entities">要插入的实体对象</param>
        /// <param name="autoSave">是否立即保存，插入后立即提交改变</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public async Task<int> InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var result = 0;
                // Below 500 rows a normal parameterised insert is used; from 500 up the rows go
                // through the Fastest bulk-copy path in pages of 100000. Both branches take the
                // sequence as a List<TEntity>, so any sequence (an array, a query) is accepted.
                if (entities.Count() < 500)
                {
                    // ExecuteCommandAsync yields the number of rows inserted.
                    result = await _db.CopyNew().Insertable<TEntity>(entities.ToList()).ExecuteCommandAsync();
                }
                else
                {
                    // BulkCopyAsync returns the number of rows copied; PageSize caps each batch at
                    // 100000 rows, so 250000 rows go in three batches.
                    result = await _db.CopyNew().Fastest<TEntity>().PageSize(100000).BulkCopyAsync(entities.ToList());
                }
                return result;
            }
            catch (Exception e)
            {
                throw e ?? new Exception("批量保存数据出错");
            }
        }

        /// <summary>
        /// 存在则更新  不存在则插入
        /// </summary>
        public Task<int> InsertOrUpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Storageable looks the entity up by primary key, inserts it when absent and updates
            // it when present; the result is the number of rows written.
            return _db.CopyNew().Storageable(entity).ExecuteCommandAsync();
        }

        /// <summary>
        /// Each entity is checked by primary key and split into inserts and updates; the result
        /// counts the rows written.
        /// </summary>
        public Task<int> InsertOrUpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Like InsertManyAsync, the sequence is taken as a List<TEntity>.
            return _db.CopyNew().Storageable(entities.ToList()).ExecuteCommandAsync();
        }


        #endregion

        #region 改
        /// <summary>
        /// 更新实体
        /// </summary>
        /// <param name="entity">要更新的实体对象</param>
        /// <param name="autoSave">是否立即保存，更新后立即提交改变</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<bool> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Updates the row with the entity's primary key, writing its column values; true when
            // a row changed.
            return _db.CopyNew().Updateable<TEntity>(entity).ExecuteCommandHasChangeAsync();
        }

        /// <summary>
        /// 根据条件更新实体
        /// </summary>
        /// <param name="entity">要更新的实体对象</param>
        /// <param name="predicate">查询条件谓语表达式</param>
        /// <param name="autoSave">是否立即保存，更新后立即提交改变</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<bool> UpdateAsync(TEntity entity, Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Rows are picked by the predicate instead of the key, and every matching row receives
            // the entity's column values.
            return _db.CopyNew().Updateable<TEntity>(entity).Where(predicate).ExecuteCommandHasChangeAsync();
        }

        /// <summary>
        /// 批量更新实体
        /// </summary>
        /// <param name="entities">要更新的实体对象</param>
        /// <param name="autoSave">是否立即保存，更新后立即提交改变</param>
        /// <param name="cancellationToken">CancellationToken异步任务取消令牌</param>
        public Task<int> UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            // Rows are matched on their primary key by the bulk update; the sequence is taken as a
            // List<TEntity>.
            return _db.CopyNew().Fastest<TEntity>().BulkUpdateAsync(entities.ToList());
        }
        #endregion


        #region 执行语句
        /// <summary>
        /// 执行查询
        /// </summary>
        public List<TEntity> ExcuteQuery(string sql, SugarParameter[] parameters)
        {
            // The parameters are bound into sql by name, and each result row is mapped to a
            // TEntity by column name.
            return _db.CopyNew().Ado.SqlQuery<TEntity>(sql, parameters);
        }

        /// <summary>
        /// 执行非查询
        /// </summary>
        public int Excute(string sql, SugarParameter[] parameters)
        {
            // Returns the affected row count that the database reports.
            return _db.CopyNew().Ado.ExecuteCommand(sql, parameters);
        }

        #endregion
        /// <summary>
        /// disposing is true when called from Dispose(); when false, as from a finalizer in a
        /// derived class, managed objects are left alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    //释放托管资源
                    _db?.Dispose();
                }
                // Set even when disposing is false, so a second call never disposes the client
                // again.
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run a finalizer for this object, since cleanup has already
            // been done.
            GC.SuppressFinalize(this);
        }
    }

}
