using System;
using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Net.Entities.Logs
{
    /// <summary>
    /// 日志: one stored log line (Application.Logs writes it, shows it as LogRecord; Application.Databases purges old ones by CreateTime).
    /// </summary>
    [EntityOrm]
    public class Log : EntityBaseExt
    {
        [SugarColumn(IsNullable = true)]
        public string? Application { get; set; }

        [SugarColumn(IsNullable = true)]
        public DateTime? LoggedTime { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Level { get; set; }

        [SugarColumn(Length = 2048, IsNullable = true)]
        public string? Message { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Logger { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Callsite { get; set; }

        [SugarColumn(Length = 2048, IsNullable = true)]
        public string? Exception { get; set; }
    }
}
