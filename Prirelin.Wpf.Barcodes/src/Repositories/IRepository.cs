using Prirelin.Wpf.Barcodes.ResultHelpers;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Prirelin.Wpf.Barcodes.Repositories
{
    /// <summary>
    /// 定义仓储基础接口
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    public interface IRepository<TEntity> : IDisposable where TEntity : class
    {
        /// <summary>
        /// 获取DBContext,方便扩展
        /// </summary>
        /// <typeparam name="TContext"></typeparam>
        /// <returns></returns>
        TContext GetDbContext<TContext>();

        /// <summary>
        /// 插入或者修改指定的实体对象
        /// </summary>
        /// <param name="entity">要插入或者修改的实体对象</param>
        /// <param name="autoSave">是否自动保存变更</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>执行的结果集，成功则跟change大于0，Change代表操作影响行数</returns>
        Task<int> InsertOrUpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 批量插入或者修改指定的实体对象
        /// </summary>
        /// <param name="entities">要插入的实体集合</param>
        /// <param name="autoSave">是否自动保存变更</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>执行的结果集，成功则跟change大于0，Change代表操作影响行数</returns>
        Task<int> InsertOrUpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 插入指定的实体对象
        /// </summary>
        /// <param name="entity">要插入的实体对象</param>
        /// <param name="autoSave">是否自动保存变更</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>执行的结果集</returns>
        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 批量插入指定的实体对象
        /// </summary>
        /// <param name="entities">要批量插入的实体集合</param>
        /// <param name="autoSave">是否自动保存变更</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>执行的结果集</returns>
        Task<int> InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 更新指定的实体对象
        /// </summary>
        /// <param name="entity">要更新的实体</param>
        /// <param name="autoSave">是否自动保存变更</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>执行的结果集</returns>
        Task<bool> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 某条件下批量更新
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="predicate"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> UpdateAsync(TEntity entity,Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 批量更新实体对象
        /// </summary>
        /// <param name="entities">要更新的实体对象集合</param>
        /// <param name="autoSave">是否自动保存变更</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>执行的结果集</returns>
        Task<int> UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 删除指定的实体对象
        /// </summary>
        /// <param name="entity">要删除的实体对象</param>
        /// <param name="autoSave">是否自动保存变更</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>执行的结果集</returns>
        Task<bool> DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 按条件删除
        /// </summary>
        /// <param name="predicate"></param>
        /// <param name="autoSave"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        Task<bool> DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据主键删除和实体与操作事
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="key">主键</param>
        /// <param name="autoSave">是否自动保存变更</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns></returns>
        Task<bool> DeleteAsync<TKey>(TKey key, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 批量删除多个实体对象
        /// </summary>
        /// <param name="entities">要删除的实体对象集合</param>
        /// <param name="autoSave">是否自动保存变更</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>执行的结果集</returns>
        Task<bool> DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 查找实体
        /// </summary>
        /// <param name="predicate">lamda表达式</param>
        /// <param name="cancellationToken">取消任务的管理</param>
        /// <returns></returns>
        Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);

        /// <summary>
        /// 查找实体
        /// </summary>
        /// <param name="predicate">lamda表达式</param>
        /// <param name="orderDescExp">排序表达式</param>
        /// <param name="cancellationToken">取消任务的管理</param>
        /// <returns></returns>
        Task<TEntity> FindDescAsync(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, object>> orderDescExp, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据主键查找实体
        /// </summary>
        /// <typeparam name="TKey">主键类型</typeparam>
        /// <param name="key">主键</param>
        /// <param name="cancellationToken">取消任务的管理</param>
        /// <returns></returns>
        Task<TEntity> FindByKeyAsync<TKey>(TKey key, CancellationToken cancellationToken = default);

        /// <summary>
        /// 根据主键判断实体是否存在
        /// </summary>
        /// <typeparam name="TKey">主键类型</typeparam>
        /// <param name="key">主键</param>
        /// <returns></returns>
        Task<bool> IsExist<TKey>(TKey key);
        
        /// <summary>
        /// 异步获取指定的实体对象。
        /// </summary>
        /// <param name="predicate">用于筛选实体对象的表达式。</param>
        /// <param name="cancellationToken">执行操作的取消通知。</param>
        /// <returns>匹配指定条件的实体对象。如果找不到匹配的实体对象，则返回 null。</returns>
        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取所有实体对象
        /// </summary>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>包含所有实体对象的列表</returns>
        Task<List<TEntity>> GetListAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取符合条件的所有实体对象
        /// </summary>
        /// <param name="predicate">筛选实体的条件表达式</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>包含符合条件的实体对象列表</returns>
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);


        /// <summary>
        /// 异步获取分页实体数据列表
        /// </summary>
        /// <param name="skipCount">起始索引（要跳过的实体数）</param>
        /// <param name="maxResultCount">每页返回的最大记录数（要读取的实体数）</param>
        /// <param name="sorting">排序字段名</param>
        /// <param name="isDesc">是否按照降序，默认为否</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>符合条件的实体数据列表</returns>
        Task<List<TEntity>> GetPagedListAsync(long skipCount, long maxResultCount, string sorting, bool isDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步获取分页信息，分页查询的结果集是指定实体类型的通用集合
        /// </summary>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每页包含的记录条数</param>
        /// <param name="predicate">分页查询的条件，要使用编写好的排序字段名</param>
        /// <param name="isDesc">是否降序排序，默认为否</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>分页信息</returns>
        Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize, Expression<Func<TEntity,object>> predicate, bool isDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 异步获取分页信息，分页查询的结果集是指定实体类型的通用集合
        /// </summary>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每页包含的记录条数</param>
        /// <param name="sorting">分页查询的条件，要使用编写好的排序字段名</param>
        /// <param name="isDesc">是否降序排序，默认为否</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>分页信息</returns>
        Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize, string sorting, bool isDesc = false, CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取实体总数
        /// </summary>
        /// <param name="cancellationToken">执行操作的取消通知。</param>
        /// <returns>符合查询条件的实体总数</returns>
        Task<int> GetCountAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 获取符合查询条件的实体总数
        /// </summary>
        /// <param name="predicate">用于筛选实体的条件表达式</param>
        /// <param name="cancellationToken">执行操作的取消通知。</param>
        /// <returns>符合查询条件的实体总数</returns>
        Task<int> GetCountAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);


        /// <summary>
        /// Runs raw SQL and maps rows to TEntity; pass values through parameters instead of joining
        /// them into the sql text.
        /// </summary>
        List<TEntity> ExcuteQuery(string sql, SugarParameter[] parameters);
        /// <summary>
        /// Runs raw SQL that returns no rows and gives back an int result; values belong in
        /// parameters, not in the sql text.
        /// </summary>
        int Excute(string sql, SugarParameter[] parameters);


        /// <summary>
        /// Exposes the SqlSugar client for queries this interface does not cover; calls made
        /// through it skip the autoSave handling of these methods.
        /// </summary>
        ISqlSugarClient GetDb();
        

        /// <summary>
        /// 异步获取分页信息，分页查询的结果集是指定实体类型的通用集合
        /// </summary>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">每页包含的记录条数</param>
        /// <param name="predicate">筛选接受的条件表达式</param>
        /// <param name="sorting">排序字段</param>
        /// <param name="isDesc">是否降序排序，默认为否</param>
        /// <param name="cancellationToken">执行操作的取消通知</param>
        /// <returns>分页信息</returns>
        Task<PageInfo<List<TEntity>>> GetPagedInfoListAsync(long pageIndex, long pageSize,Expression<Func<TEntity,bool>> predicate, string sorting, bool isDesc = false, CancellationToken cancellationToken = default);
    }
}
