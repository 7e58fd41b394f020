/*
 * Audit-field DTO without an Id: delete and active flags, remark, creator and editor ids, and
 * times.
 */
using System;
using System.ComponentModel;

namespace Prirelin.Wpf.Barcodes.EntityHelper.DtoBase
{
    /// <summary>
    /// 第二种扩展dto,没有id
    /// </summary>
    public class DtoExt : BasicDto
    {
        public long IsDeleted { get; set; }

        public long IsActive { get; set; }

        public string ExtraProperty { get; set; }

        public string Remark { get; set; }

        public long Creator { get; set; }

        public long Editor { get; set; }

        /// <summary>
        /// Unlike DtoFull, these times are non-nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime CreateTime { get; set; }
        public DateTime EditTime { get; set; }

        public long CreateTimeStamp { get; set; }

        public long EditTimeStamp { get; set; }
    }
}
