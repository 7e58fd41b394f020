using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Net.Entities.Records
{
    /// <summary>
    /// 虚拟号记录: the tray and layer a virtual id was given for a barcode (Application.GradingModule writes it, Application reads the newest for an id).
    /// </summary>
    [EntityOrm]
    public class VirtualIdRecord : EntityBaseExt
    {
        [SugarColumn(IsNullable = true)]
        public string? Barcode { get; set; }

        public int TrayNo { get; set; }

        public int Layer { get; set; }

        public int VirId { get; set; }
    }
}
