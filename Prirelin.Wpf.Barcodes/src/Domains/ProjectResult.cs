using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Wpf.Barcodes.Domains
{
    /// <summary>
    /// 项目结果
    /// </summary>
    [SugarTable("barcode_project_result", TableDescription = "项目结果")]
    [EntityOrm]
    public class ProjectResult : EntityBaseExt
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? ProjectName { get; set; }


        /// <summary>
        /// 工段
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Wks { get; set; }
        /// <summary>
        /// 一维码1
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Barcode1 { get; set; }


        /// <summary>
        /// 一维码2
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Barcode2 { get; set; }


        /// <summary>
        /// 一维码3
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Barcode3 { get; set; }

        /// <summary>
        /// 一维码4
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? SecurityBarcode { get; set; }


        /// <summary>
        /// 一维码4长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? SecurityBarcodeLength { get; set; }


        /// <summary>
        /// 实际一维码4长度
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? SecurityBarcodeActLength { get; set; }
        /// <summary>
        /// MES返回信息
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? MesResp { get; set; }


        /// <summary>
        /// MES状态
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? MesResult { get; set; }


        /// <summary>
        /// 最终状态
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Result { get; set; }




        /// <summary>
        /// 时间消耗
        /// </summary>
        public int TimeCost { get; set; }

    }
}
