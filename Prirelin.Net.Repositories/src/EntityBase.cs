/*
 * Base classes that SqlSugar maps to tables. EntityBase supplies a long primary key Id, and
 * EntityBaseExt adds delete and active flags, free-text fields, creator and editor ids, and times.
 * When an object insert leaves Id at 0, RepositortExts.DataExecuting fills in a snowflake id; it
 * also stamps CreateTime on insert and EditTime on insert and update. The "0" and "1" defaults are
 * column defaults, which SQLite code-first applies because SqliteCodeFirstEnableDefaultValue is
 * turned on.
 */
using System;
using SqlSugar;
using Yitter.IdGenerator;

namespace Prirelin.Net.Repositories
{
    /// <summary>
    /// 基础信息
    /// </summary>
    public class EntityBase
    {
        /// <summary>
        /// 主键编号
        /// </summary>
        [SugarColumn(ColumnDescription = "Id", IsPrimaryKey = true)]
        public long Id { get; set; }
    }

    /// <summary>
    /// 基础扩展信息
    /// </summary>
    public class EntityBaseExt : EntityBase
    {
       
        /// <summary>
        /// 删除标识
        /// </summary>
        [SugarColumn(DefaultValue = "0", IsNullable = true)]
        public long IsDeleted { get; set; }

        /// <summary>
        /// 在用过标识  0未启用 1启用
        /// </summary>
        [SugarColumn(DefaultValue = "1", IsNullable = true)]
        public long IsActive { get; set; }

        /// <summary>
        /// 扩展属性（存储JSON格式）
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? ExtraProperty { get; set; }

        /// <summary>
        /// Nullable text column with no column default.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Description { get; set; }

        /// <summary>
        /// 注释描述描述
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string? Remark { get; set; }

        /// <summary>
        /// 创建者
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public long Creator { get; set; }

        /// <summary>
        /// 编辑者
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public long Editor { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        
        [SugarColumn(IsNullable = true)]
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 编辑时间
        /// </summary>
       
        [SugarColumn(IsNullable = true)]
        public DateTime? EditTime { get; set; }

        /// <summary>
        /// Not stamped by DataExecuting, which matches only the exact names CreateTime and
        /// EditTime, so callers must set this value themselves.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public long CreateTimeStamp { get; set; }

        /// <summary>
        /// Same as CreateTimeStamp: the insert and update hook never touches it.
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public long EditTimeStamp { get; set; }
    }

}
