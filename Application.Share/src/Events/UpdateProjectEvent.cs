using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 启用的项目已更新（ProjectInfo.Project 已重新加载）
    /// </summary>
    public class UpdateProjectEvent : PubSubEvent
    {
    }
}
