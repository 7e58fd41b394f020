using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 清除此时间之前的日志
    /// </summary>
    public class LogClearEvent : PubSubEvent<DateTime>
    {
    }
}
