using Prism.Events;

namespace Cores.Events
{
    /// <summary>
    /// 运行状态改变的事件消息。
    /// </summary>
    public class StateNessage : PubSubEvent<string>
    {
        /// <summary>
        /// 运行状态改变的事件消息。
        /// </summary>
        public StateNessage()
        {

        }
    }
}
