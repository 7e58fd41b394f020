using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 最小化主窗口
    /// </summary>
    public class MiniViewEvent : PubSubEvent
    {
    }
}
