using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Net.Entities.Projects
{
    /// <summary>
    /// 流水线节点: a position on the flow line and the PLC address of the virtual id there.
    /// </summary>
    [EntityOrm]
    public class FlowLinePosition : EntityBaseExt
    {
        public long ProjectConfigId { get; set; }

        public int Index { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Name { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? VirtualAddr { get; set; }
    }
}
