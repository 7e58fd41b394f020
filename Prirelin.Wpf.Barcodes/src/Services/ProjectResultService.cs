using Prirelin.Wpf.Barcodes.Domains;
using Prirelin.Wpf.Barcodes.Interfaces;
using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Wpf.Barcodes.Services
{
    /// <summary>
    /// 项目结果服务类
    /// </summary>
    [ServiceOrm]
    public class ProjectResultService : SqlSugarRepository<ProjectResult>, IProjectResultService
    {
        /// <summary>
        /// Keeps the same client passed to the base repository, so queries added here share its
        /// connection scope.
        /// </summary>
        private readonly ISqlSugarClient _db;

        /// <summary>
        /// The client is resolved from the container, which registers ISqlSugarClient as a
        /// singleton.
        /// </summary>
        public ProjectResultService(ISqlSugarClient sqlSugarClient) : base(sqlSugarClient)
        {
            _db = sqlSugarClient;
        }

        public Task<PageInfo<List<ProjectResult>>> GetPagedInfoListAsync(long pageIndex, long pageSize)
        {
            // Ids come from the snowflake generator and grow with time, so the highest Id is the newest record.
            return GetPagedInfoListAsync(pageIndex, pageSize, "Id", true);
        }
    }
}
