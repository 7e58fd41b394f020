using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 到位状态显示
    /// </summary>
    public class InPositionDisplayEvent : PubSubEvent<string>
    {
    }
}
