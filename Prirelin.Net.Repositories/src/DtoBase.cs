using System;

namespace Prirelin.Net.Repositories
{
    /// <summary>
    /// Common base with no members, so DTO kinds can be constrained or handled together.
    /// </summary>
    public abstract class BasicDto
    {
       
    }
    /// <summary>
    /// Carries only the key, for views that need nothing else.
    /// </summary>
    public class DtoBase : BasicDto
    {
        public long Id { get; set; }
    }

    /// <summary>
    /// Mirrors the audit columns of EntityBaseExt but has no Id, and its times are non-nullable, so
    /// an unset time maps to DateTime.MinValue.
    /// </summary>
    public class DtoExt : BasicDto
    {
        /// <summary>
        /// 删除标识
        /// </summary>
        public long IsDeleted { get; set; }

        /// <summary>
        /// 在用过标识  0未启用 1启用
        /// </summary>
        public long IsActive { get; set; }

        /// <summary>
        /// 扩展属性（存储JSON格式）
        /// </summary>
        public string? ExtraProperty { get; set; }

        /// <summary>
        /// 注释描述描述
        /// </summary>
        public string? Remark { get; set; }

        /// <summary>
        /// 创建者
        /// </summary>
        public long Creator { get; set; }

        /// <summary>
        /// 编辑者
        /// </summary>
        public long Editor { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 编辑时间
        /// </summary>
        public DateTime EditTime { get; set; }

        /// <summary>
        /// Not filled by the insert hook, which only sets CreateTime, so this stays 0 unless the
        /// caller sets it.
        /// </summary>
        public long CreateTimeStamp { get; set; }

        public long EditTimeStamp { get; set; }


    }

    /// <summary>
    /// Id plus the audit fields; unlike DtoExt the times are nullable, so a null database value
    /// maps without falling back to a default.
    /// </summary>
    public class DtoFull : DtoBase
    {

        /// <summary>
        /// 删除标识
        /// </summary>
        public long IsDeleted { get; set; }

        /// <summary>
        /// 在用过标识  0未启用 1启用
        /// </summary>
        public long IsActive { get; set; }

        /// <summary>
        /// 扩展属性（存储JSON格式）
        /// </summary>
        public string? ExtraProperty { get; set; }

        /// <summary>
        /// 注释描述描述
        /// </summary>
        public string? Remark { get; set; }

        /// <summary>
        /// 创建者
        /// </summary>
        public long Creator { get; set; }

        /// <summary>
        /// 编辑者
        /// </summary>
        public long Editor { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 编辑时间
        /// </summary>
        public DateTime? EditTime { get; set; }

        public long CreateTimeStamp { get; set; }

        public long EditTimeStamp { get; set; }

    }
}
