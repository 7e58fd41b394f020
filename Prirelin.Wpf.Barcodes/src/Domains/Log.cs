/*
 * SqlSugar entity for the barcode_Log table, one row per log entry; every column is nullable, and
 * all text columns are declared at 191 characters except Message.
 */
using Prirelin.Net.Repositories;
using SqlSugar;
using System;

namespace Prirelin.Wpf.Barcodes.Domains;

/// <summary>
/// 日志
/// </summary>
[SugarTable("barcode_Log", TableDescription = "日志")]
[EntityOrm]
public class Log : EntityBaseExt
{

    [SugarColumn(Length = 191, IsNullable = true)]
    public string Application { get; set; }


    [SugarColumn(IsNullable = true)]
    public DateTime? LoggedTime { get; set; }


    [SugarColumn(Length = 191, IsNullable = true)]
    public string Level { get; set; }


    /// <summary>
    /// Message allows up to 2048 characters, much wider than the other text columns.
    /// </summary>
    [SugarColumn(Length = 2048, IsNullable = true)]
    public string Message { get; set; }


    [SugarColumn(Length = 191, IsNullable = true)]
    public string Logger { get; set; }


    [SugarColumn(Length = 191, IsNullable = true)]
    public string Callsite { get; set; }


    [SugarColumn(Length = 191, IsNullable = true)]
    public string Exception { get; set; }

}
