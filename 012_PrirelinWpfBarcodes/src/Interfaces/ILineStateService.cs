using System.Threading.Tasks;
using Prirelin.Wpf.Barcodes.Domains;
using Prirelin.Wpf.Barcodes.Interfaces.Dtos;
using Prirelin.Wpf.Barcodes.Repositories;
using Prirelin.Wpf.Barcodes.ServiceHelper;

namespace Prirelin.Wpf.Barcodes.Interfaces
{
    /// <summary>
    /// 产线状态服务接口规范
    /// </summary>
    [ServiceOrm]
    public interface ILineStateService : IRepository<LineState>
    {
        /// <summary>
        /// 更新产线状态
        /// </summary>
        /// <param name="lineState"></param>
        /// <returns></returns>
        Task<bool> UpdateLineStateAsync(LineStateDto lineState);
    }
}
