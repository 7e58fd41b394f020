using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 日志显示开关
    /// </summary>
    public class LogEnableEvent : PubSubEvent<bool>
    {
    }
}
