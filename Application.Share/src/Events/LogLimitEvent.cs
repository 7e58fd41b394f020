using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 日志显示条数上限
    /// </summary>
    public class LogLimitEvent : PubSubEvent<int>
    {
    }
}
