using Application.Share.Events;
using Cores.Enums;
using Cores.Ioc;

namespace Application.Share.Loggers
{
    /// <summary>
    /// 记录一条 Info 日志：发布 LogEvent，由日志面板显示并保存
    /// </summary>
    public static class LoggerService
    {
        /// <summary>
        /// message 为中文内容，message2 / enMessage 为英文内容（界面为英文时使用）；logger 为条码，callsite 为调用位置
        /// </summary>
        public static void LoggerInfo(string message, string? logger = null, string? callsite = null, string? message2 = null, string? enMessage = null)
        {
            var english = message2 ?? enMessage;
            PrismProvider.EventAggregator.GetEvent<LogEvent>().Publish(new LogModel
            {
                LoggedTime = DateTime.Now,
                Message = PrismProvider.LanguageManager?.Current == LanguageType.EN && !string.IsNullOrEmpty(english) ? english : message,
                Level = "Info",
                Logger = logger,
                Callsite = callsite,
            });
        }
    }
}
