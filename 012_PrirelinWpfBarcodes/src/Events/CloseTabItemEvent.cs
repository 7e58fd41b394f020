using Prism.Events;

namespace Prirelin.Wpf.Barcodes.Events
{
    /// <summary>
    /// 关闭Tab页
    /// </summary>
    public class CloseTabItemEvent : PubSubEvent<string>
    {

    }
}
