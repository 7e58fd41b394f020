using Prirelin.Net.Repositories;
using SqlSugar;

namespace Prirelin.Net.Entities.Ingredients
{
    /// <summary>
    /// 配方: one layer of a project, with the angle, flip and rotate commands written for it.
    /// </summary>
    [EntityOrm]
    public class Ingredient : EntityBaseExt
    {
        public long ProjectId { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? LayerNo { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Angle { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Flip { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? Rotate { get; set; }

        [SugarColumn(IsNullable = true)]
        public string? LayoutType { get; set; }
    }
}
