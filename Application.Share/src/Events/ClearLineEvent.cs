using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 清线：true 暂停到位检测，false 已确认清线
    /// </summary>
    public class ClearLineEvent : PubSubEvent<bool>
    {
    }
}
