namespace Prirelin.Wpf.Barcodes.EntityHelper.DtoBase
{
    /// <summary>
    /// 定义DTO的基类
    /// </summary>
    public class DtoBase : BasicDto
    {
        /// <summary>
        /// 主键Id
        /// </summary>
        public long Id { get; set; }
    }
}
