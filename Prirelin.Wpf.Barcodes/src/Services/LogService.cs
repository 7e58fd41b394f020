/*
 * Serves Log rows through the generic SqlSugar repository base under ILogService, and adds no
 * members of its own.
 */
using Prirelin.Wpf.Barcodes.Domains;
using Prirelin.Net.Repositories;
using SqlSugar;
using prirelin.net.vi.interfaces;

namespace Prirelin.Wpf.Barcodes.Services;

[ServiceOrm]
public class LogService : SqlSugarRepository<Log>, ILogService
{
    private readonly ISqlSugarClient _db;

    public LogService(ISqlSugarClient sqlSugarClient) : base(sqlSugarClient)
    {
        _db = sqlSugarClient;
    }
}
