using SqlSugar;

namespace Prirelin.Wpf.Barcodes.EntityHelper
{
    /// <summary>
    /// 定义表基类
    /// </summary>
    public class EntityBase
    {
        /// <summary>
        /// 主键Id
        /// </summary>
        [SugarColumn(ColumnDescription = "Id", IsPrimaryKey = true, IsIdentity = false)]
        public long Id { get; set; }
    }
}
