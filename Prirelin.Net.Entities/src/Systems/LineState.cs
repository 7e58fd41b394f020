using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Net.Entities.Systems
{
    /// <summary>
    /// 流水线状态
    /// </summary>
    [SugarTable("LineState", TableDescription = "流水线状态")]
    [EntityOrm]
    public class LineState : EntityBaseExt
    {
        /// <summary>
        /// 模块位置
        /// </summary>
        [SugarColumn]
        public bool ModuleInPosition { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        [SugarColumn(IsNullable = true, Length = 50)]
        public string? Barcode { get; set; }
    }
}
