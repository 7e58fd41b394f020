using Prism.Events;

namespace Prirelin.Wpf.Barcodes.Events
{
    /// <summary>
    /// 关闭程序事件
    /// </summary>
    public class CloseAppEvent : PubSubEvent<bool>
    {

    }
}
