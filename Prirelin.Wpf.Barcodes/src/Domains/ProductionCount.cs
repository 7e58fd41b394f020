using Prirelin.Net.Repositories;
using SqlSugar;
using System.ComponentModel.DataAnnotations;

namespace Prirelin.Wpf.Barcodes.Domains
{
    /// <summary>
    /// 生产计数统计
    /// </summary>
    [SugarTable("barcode_production_count", TableDescription = "生产计数")]
    [EntityOrm]
    public class ProductionCount : EntityBaseExt
    {


        /// <summary>
        /// 模组良率
        /// </summary>
        [SugarColumn(IsNullable = true, Length = 20)]
        [MaxLength(20)]
        public string? ModuleOkRate { get; set; }


        /// <summary>
        /// 模组OK数量
        /// </summary>
        [SugarColumn]
        public int ModuleOKCount { get; set; }


        /// <summary>
        /// 模组NG数量
        /// </summary>
        [SugarColumn]
        public int ModuleNGCount { get; set; }

        /// <summary>
        /// 模组数量
        /// </summary>
        [SugarColumn]
        public int ModuleCount { get; set; }


        /// <summary>
        /// 计数时间
        /// </summary>
        [SugarColumn(IsNullable = true, Length = 50)]
        [MaxLength(50)]
        public string? RecordTime { get; set; }



    }
}
