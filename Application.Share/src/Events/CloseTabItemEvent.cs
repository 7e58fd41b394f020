using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 关闭Tab页
    /// </summary>
    public class CloseTabItemEvent : PubSubEvent<string>
    {

    }
}
