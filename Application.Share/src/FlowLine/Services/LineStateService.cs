/*
 * Keeps one line-state row. The update method looks up the first row with a positive Id and
 * inserts the mapped DTO when there is none; otherwise it saves the found row with the new values.
 * Each query and write runs on a fresh client from CopyNew.
 */
using System;
using System.Threading.Tasks;
using Application.FlowLine.Interfaces;
using Application.FlowLine.Interfaces.Dtos;
using Prirelin.Net.Entities.Systems;
using Prirelin.Net.Repositories;
using Mapster;
using SqlSugar;

namespace Application.FlowLine.Services;

[ServiceOrm]
public class LineStateService : SqlSugarRepository<LineState>,ILineStateService
{
    private readonly ISqlSugarClient _db;
    private long _stateId = 0;
    public LineStateService(ISqlSugarClient sqlSugarClient) : base(sqlSugarClient)
    {
        _db = sqlSugarClient;

    }
    public  async Task<bool> UpdateLineStateAsync(LineStateDto lineState)
    {
        var model =await _db.CopyNew().Queryable<LineState>().FirstAsync(m => m.Id > 0) ;
        if (model == null)
        {
            var line = lineState.Adapt<LineState>();
            return await _db.CopyNew().Insertable(line).ExecuteReturnEntityAsync() != null;
        }
        // Only the in-position flag and the barcode change; the row's other columns keep their
        // stored values.
        model.ModuleInPosition = lineState.ModuleInPosition;
        model.Barcode = lineState.Barcode;
        return await _db.CopyNew().Updateable(model).ExecuteCommandAsync()>0;
    }

    public Task<LineState> GetLineStateAsync()
    {
        return _db.CopyNew().Queryable<LineState>().FirstAsync(m => m.Id > 0);
    }
}
