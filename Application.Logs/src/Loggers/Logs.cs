using NLog;

namespace Loggers
{
    /// <summary>
    /// 日志文件：按调用位置命名的 NLog 记录器写入，文件位置由程序目录下的 nlog.config 决定
    /// </summary>
    public static class Logs
    {
        public static void Loginfo(string message, string callsite)
        {
            LogManager.GetLogger(callsite).Info(message);
        }

        public static void LogError(string? exception, string callsite)
        {
            LogManager.GetLogger(callsite).Error(exception);
        }

        public static void LogError(this Exception ex, string callsite) => LogError(ex.ToString(), callsite);
    }
}
