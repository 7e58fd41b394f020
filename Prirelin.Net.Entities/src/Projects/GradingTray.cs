using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Net.Entities.Projects
{
    /// <summary>
    /// 挡位: a tray of grading machine DeviceIndex (1 or 2), its count addresses and its handling flags.
    /// </summary>
    [EntityOrm]
    public class GradingTray : EntityBaseExt
    {
        public long ProjectConfigId { get; set; }

        public int DeviceIndex { get; set; }

        public int Index { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Name { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? ActualCountAddr { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? MaxCountAddr { get; set; }

        public bool IsIgnore { get; set; }

        public bool IsAngle { get; set; }

        public bool IsRotate { get; set; }

        public bool IsFlip { get; set; }

        public bool IsPacking { get; set; }
    }
}
