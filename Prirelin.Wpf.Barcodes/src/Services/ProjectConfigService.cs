/*
 * Repository for ProjectConfig. All data access comes from SqlSugarRepository, and the ServiceOrm
 * marker lets the service scan register it under its interfaces.
 */
using Prirelin.Wpf.Barcodes.Domains;
using Prirelin.Wpf.Barcodes.Interfaces;
using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Wpf.Barcodes.Services
{
    /// <summary>
    /// 项目配置服务类
    /// </summary>
    [ServiceOrm]
    public class ProjectConfigService : SqlSugarRepository<ProjectConfig>, IProjectConfigService
    {
        /// <summary>
        /// Keeps the same client that is passed to the base repository.
        /// </summary>
        private readonly ISqlSugarClient _db;

        public ProjectConfigService(ISqlSugarClient sqlSugarClient) : base(sqlSugarClient)
        {
            _db = sqlSugarClient;
        }
    }
}
