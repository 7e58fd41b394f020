using Prirelin.Net.Repositories;
using Prirelin.Wpf.Barcodes.Domains;

namespace prirelin.net.vi.interfaces
{
    /// <summary>
    /// 日志服务接口规范
    /// </summary>
    public interface ILogService : IRepository<Log>
    {
    }
}
