using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 触发计数
    /// </summary>
    public class TriggerCountEvent : PubSubEvent
    {
    }
}
