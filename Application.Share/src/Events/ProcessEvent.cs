using Application.Share.Models;
using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 流程的一步；订阅者按 ProcessContext.CurrentEvent 过滤
    /// </summary>
    public class ProcessEvent : PubSubEvent<ProcessContext>
    {
    }
}
