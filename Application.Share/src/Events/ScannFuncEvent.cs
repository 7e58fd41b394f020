using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 扫码功能是否启用
    /// </summary>
    public class ScannFuncEvent : PubSubEvent<bool>
    {
    }
}
