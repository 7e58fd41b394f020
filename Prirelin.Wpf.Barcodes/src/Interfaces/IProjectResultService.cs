using Prirelin.Net.Repositories;
using Prirelin.Wpf.Barcodes.Domains;

namespace Prirelin.Wpf.Barcodes.Interfaces
{
    /// <summary>
    /// 项目结果服务接口规范
    /// </summary>
    public interface IProjectResultService : IRepository<ProjectResult>
    {
        /// <summary>
        /// 分页查询作业记录，最新的在前
        /// </summary>
        Task<PageInfo<List<ProjectResult>>> GetPagedInfoListAsync(long pageIndex, long pageSize);
    }
}
