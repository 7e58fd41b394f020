using Prism.Events;

namespace Prirelin.Wpf.Barcodes.Events
{
    /// <summary>
    /// 打开菜单导航
    /// </summary>
    public class OpenMenuEvent : PubSubEvent<string>
    {

    }
}
