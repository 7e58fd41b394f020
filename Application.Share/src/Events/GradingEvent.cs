using Application.Share.Models;
using Prism.Events;

namespace Application.Share.Events
{
    /// <summary>
    /// 各档位的数量信息
    /// </summary>
    public class GradingEvent : PubSubEvent<List<TrayInfo>>
    {
    }
}
