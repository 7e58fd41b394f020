using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 关闭程序事件
    /// </summary>
    public class CloseAppEvent : PubSubEvent<bool>
    {

    }
}
