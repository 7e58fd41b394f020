using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 分档工作控制：true 工作，false 停止
    /// </summary>
    public class WorkControlEvent : PubSubEvent<bool>
    {
    }
}
