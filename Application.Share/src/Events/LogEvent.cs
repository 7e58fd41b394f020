using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 一条日志（由 LoggerService 发布）
    /// </summary>
    public class LogEvent : PubSubEvent<LogModel>
    {
    }
}
