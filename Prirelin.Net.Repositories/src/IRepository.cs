using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Prirelin.Net.Repositories
{

    /// <summary>
    /// 通用仓储接口
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public interface IRepository<TEntity> : IDisposable where TEntity : class
    {
      
        /// <summary>
        /// 获取上下文
        /// </summary>
        /// <typeparam name="TContext"></typeparam>
        /// <returns></returns>
        TContext GetDbContext<TContext>();


        #region insert and update

        /// <summary>
        /// Insert an entity if the entity.keyValue==null insert else update
        /// 
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<int> InsertOrUpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// batch insert or update
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<int> InsertOrUpdateManyAsync(IEnumerable<TEntity> entities,
           bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Insert an entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// batch Insert an entity
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<int> InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Update an entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> UpdateAsync(TEntity entity, bool autoSave = false,
            CancellationToken cancellationToken = default);


        /// <summary>
        /// Update an entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="predicate"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> UpdateAsync(TEntity entity, Expression<Func<TEntity, bool>> predicate, bool autoSave = false,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// batch Update an entity
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>

        Task<int> UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        #endregion

        #region delete

        /// <summary>
        /// Delete an entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete multiple entities by given predicate
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> DeleteAsync(Expression<Func<TEntity, bool>> predicate,
            bool autoSave = false, CancellationToken cancellationToken = default);


        /// <summary>
        /// Delete an entity by its primary key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> DeleteAsync<TKey>(TKey key, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete multiple entities
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        #endregion

        #region qurey

        /// <summary>
        /// 查询一个实体
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// 查找指定表达式的的单一实体降序排列
        /// </summary>
        /// <param name="predicate">查询条件</param>
        /// <param name="orderDescExp">降序字段表达式</param>
        /// <param name="cancellationToken">异步标记</param>
        /// <returns>返回单一记录</returns>
        Task<TEntity> FindDescAsync(Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> orderDescExp,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// 查询指定Key的值
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="key"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<TEntity> FindByKeyAsync<TKey>(TKey key, CancellationToken cancellationToken = default);

        /// <summary>
        /// 检查实例Key是否存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        Task<bool> IsExist<TKey>(TKey key);

        /// <summary>
        /// 查询一个实体
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);

        /// <summary>
        /// 查询实体列表
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<List<TEntity>> GetListAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 查询实体列表
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取分页查询的列表
        /// </summary>
        /// <param name="skipCount">要跳过的记录数</param>
        /// <param name="maxResultCount">要获取的记录数</param>
        /// <param name="sorting">排序</param>
        /// <param name="isDesc">是否降序排序</param>
        /// <param name="cancellationToken">异步取消标记</param>
        /// <returns>分页查询结果</returns>
        Task<List<TEntity>> GetPagedListAsync(long skipCount, long maxResultCount, string sorting, bool isDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取分页查询的结果
        /// </summary>
        /// <param name="pageIndex">索引</param>
        /// <param name="pageSize">要获取的记录数</param>
        /// <param name="predicate">条件</param>
        /// <param name="isDesc">是否降序</param>
        /// <param name="cancellationToken">异步取消标记</param>
        /// <returns>分页查询带总数</returns>
        Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize, Expression<Func<TEntity, object>> predicate, bool isDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取分页查询的结果
        /// </summary>
        /// <param name="pageIndex">索引</param>
        /// <param name="pageSize">要获取的记录数</param>
        /// <param name="sorting">排序</param>
        /// <param name="isDesc">是否降序</param>
        /// <param name="cancellationToken">异步取消标记</param>
        /// <returns>分页查询带总数</returns>
        Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize, string sorting, bool isDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 计数
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<int> GetCountAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取指定表达式行数
        /// </summary>
        /// <param name="predicate">表达式predicate</param>
        /// <param name="cancellationToken">取消标记</param>
        /// <returns>表达式行数数量</returns>
        Task<int> GetCountAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);

        /// <summary>
        /// sql语句查询
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<TEntity> ExcuteQuery(string sql, SugarParameter[] parameters);

        /// <summary>
        /// sql语句执行，变更语句
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public int Excute(string sql, SugarParameter[] parameters);


        /// <summary>
        /// 获取分页查询的结果
        /// </summary>
        /// <param name="pageIndex">索引</param>
        /// <param name="pageSize">要获取的记录数</param>
        /// <param name="predicate">条件表达式</param>
        /// <param name="sorting">排序</param>
        /// <param name="isDesc">是否降序</param>
        /// <param name="cancellationToken">异步取消标记</param>
        /// <returns>分页查询带总数</returns>
        Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize, Expression<Func<TEntity, bool>> predicate, string sorting, bool isDesc = false, CancellationToken cancellationToken = default);
        #endregion

        /// <summary>
        /// 获取db
        /// </summary>
        /// <returns></returns>
        ISqlSugarClient GetDb();


    }


}
