using Prirelin.Net.Repositories;
using Prirelin.Wpf.Barcodes.Domains;

namespace Prirelin.Wpf.Barcodes.Interfaces
{
    /// <summary>
    /// 项目配置服务接口规范
    /// </summary>
    public interface IProjectConfigService : IRepository<ProjectConfig>
    {
    }
}
