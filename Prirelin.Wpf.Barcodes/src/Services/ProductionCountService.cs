/*
 * Serves ProductionCount rows through the generic SqlSugar repository base under
 * IProductionCountService; the constructor only passes on and keeps the client.
 */
using Prirelin.Wpf.Barcodes.Domains;
using Prirelin.Wpf.Barcodes.Interfaces;
using Prirelin.Wpf.Barcodes.Models;
using Prirelin.Net.Repositories;
using Mapster;
using SqlSugar;

namespace Prirelin.Wpf.Barcodes.Services;

[ServiceOrm]
public class ProductionCountService : SqlSugarRepository<ProductionCount>,IProductionCountService
{
    private readonly ISqlSugarClient _db;
    public ProductionCountService(ISqlSugarClient sqlSugarClient):base(sqlSugarClient)
    {
        _db = sqlSugarClient;
    }
}
