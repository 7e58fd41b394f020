using Prirelin.Net.Entities.Records;

namespace Application.Mes.Models
{
    /// <summary>
    /// 条码记录表格的一行：BarcodeRecord 的字段加本页序号 Index
    /// </summary>
    public class BarcodeRecordModel : BarcodeRecord
    {
        public int Index { get; set; }
    }
}
