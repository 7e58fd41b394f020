/*
 * Holds one flag telling whether the database should be created.
 */
namespace Prirelin.Wpf.Barcodes.Extensions
{
    public class DbConfigs
    {
        /// <summary>
        /// 创建数据
        /// </summary>
        public bool IsCreateDb { get; set; }
    }
}
