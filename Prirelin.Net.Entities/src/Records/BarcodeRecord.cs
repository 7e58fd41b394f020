using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Net.Entities.Records
{
    /// <summary>
    /// 条码记录: a packed barcode with its tray, layer and batch, and the pallet once the full tray was sent to MES (Application.Mes).
    /// </summary>
    [EntityOrm]
    public class BarcodeRecord : EntityBaseExt
    {
        [SugarColumn(IsNullable = true)]
        public string? Barcode { get; set; }

        public int TrayNo { get; set; }

        public int Layer { get; set; }

        public int VirtualId { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? BatchNo { get; set; }

        /// <summary>
        /// 0 not yet sent, 1 sent to MES.
        /// </summary>
        [SugarColumn(DefaultValue = "0")]
        public int IsSent { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? PalletNbr { get; set; }
    }
}
