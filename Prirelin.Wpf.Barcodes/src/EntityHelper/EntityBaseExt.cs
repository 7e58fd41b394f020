using SqlSugar;
using System;

namespace Prirelin.Wpf.Barcodes.EntityHelper
{
    /// <summary>
    /// 定义扩展属性的基类
    /// </summary>
    public class EntityBaseExt : EntityBase
    {
        /// <summary>
        /// 逻辑删除。1:已删除，0:正常
        /// </summary>
        [SugarColumn(IsNullable = true, DefaultValue = "0")]
        public long? IsDeleted { get; set; }

        /// <summary>
        /// 是否可用。1:可用,0：不可用
        /// </summary>
        [SugarColumn(IsNullable = true, DefaultValue = "1")]
        public long? IsActive { get; set; }

        /// <summary>
        /// 扩展字符串
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string ExtraProperty { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Description { get; set; }

        /// <summary>
        /// 备注说明
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Remark { get; set; }

        /// <summary>
        /// 创建人Id
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public long? Creator { get; set; }

        /// <summary>
        /// 编辑人Id
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public long? Editor { get; set; }

        /// <summary>
        /// 新增时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 编辑时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime? EditTime { get; set; }

        /// <summary>
        /// 新增时间(时间戳格式)
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public long? CreateTimeStamp { get; set; }

        /// <summary>
        /// 编辑时间(时间戳格式)
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public long? EditTimeStamp { get; set; }
    }
}
