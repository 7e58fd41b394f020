using Application.Share.Models;
using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 流水线各位置的虚拟号信息
    /// </summary>
    public class FlowLineNodeEvent : PubSubEvent<List<VirtualInfo>>
    {
    }
}
