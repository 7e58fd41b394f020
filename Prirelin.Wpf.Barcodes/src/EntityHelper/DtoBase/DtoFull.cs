using System;
using System.ComponentModel;

namespace Prirelin.Wpf.Barcodes.EntityHelper.DtoBase
{
    /// <summary>
    /// 继承了DtoBase的类
    /// </summary>
    public class DtoFull : DtoBase
    {
        /// <summary>
        /// 逻辑删除
        /// </summary>
        public long IsDeleted { get; set; }

        /// <summary>
        /// 是否有效
        /// </summary>
        public long IsActive { get; set; }

        /// <summary>
        /// 扩展属性
        /// </summary>
        public string ExtraProperty { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public long Creator { get; set; }

        /// <summary>
        /// 编辑人
        /// </summary>
        public long Editor { get; set; }

        /// <summary>
        /// 创建时间，DTO格式默认可空
        /// </summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 编辑时间，DTO格式默认可空
        /// </summary>
        public DateTime? EditTime { get; set; }

        /// <summary>
        /// 创建时间戳
        /// </summary>
        public long CreateTimeStamp { get; set; }

        /// <summary>
        /// 编辑时间戳
        /// </summary>
        public long EditTimeStamp { get; set; }
    }
}
