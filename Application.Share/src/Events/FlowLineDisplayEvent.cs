using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 流水线状态显示
    /// </summary>
    public class FlowLineDisplayEvent : PubSubEvent<string>
    {
    }
}
