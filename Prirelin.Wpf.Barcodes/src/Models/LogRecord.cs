using System;

namespace Prirelin.Wpf.Barcodes.Models
{
    /// <summary>
    /// 定义日志记录类
    /// </summary>
    public class LogRecord
    {
        /// <summary>
        /// 定义序号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        ///  定义应用程序
        /// </summary>
        public string Application { get; set; }

        /// <summary>
        /// 定义记录时间
        /// </summary>
        public DateTime? LoggedTime { get; set; }

        /// <summary>
        /// 定义级别
        /// </summary>
        public string Level { get; set; }

        /// <summary>
        /// 定义消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 定义记录对象
        /// </summary>
        public string Logger { get; set; }

        /// <summary>
        /// 定义位置
        /// </summary>
        public string Callsite { get; set; }

        /// <summary>
        /// 定义异常
        /// </summary>
        public string Exception { get; set; }
    }
}
