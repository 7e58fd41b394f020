namespace Prirelin.Wpf.Barcodes.ResultHelpers
{
    /// <summary>
    /// 分页结果类
    /// </summary>
    public class PageInfo<T>
    {
        /// <summary>
        /// 当前页码
        /// </summary>
        public long PageIndex { get; set; }

        /// <summary>
        /// 每页条数
        /// </summary>
        public long PageSize { get; set; }

        /// <summary>
        /// 总条数
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        /// 结果数据
        /// </summary>
        public T Data { get; set; }
    }
}
