using Prirelin.Net.Repositories;
using Prirelin.Wpf.Barcodes.Domains;

namespace Prirelin.Wpf.Barcodes.Interfaces
{
    /// <summary>
    /// 生产计数服务接口规范
    /// </summary>
    public interface IProductionCountService : IRepository<ProductionCount>
    {
    }
}
