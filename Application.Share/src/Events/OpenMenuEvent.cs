using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 打开菜单导航
    /// </summary>
    public class OpenMenuEvent : PubSubEvent<string>
    {

    }
}
