using System.Threading.Tasks;
using Application.FlowLine.Interfaces.Dtos;
using Prirelin.Net.Entities.Systems;
using Prirelin.Net.Repositories;

namespace Application.FlowLine.Interfaces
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

        /// <summary>
        /// 读取产线状态: the single state row, or null while none has been written.
        /// </summary>
        Task<LineState> GetLineStateAsync();
    }
}
