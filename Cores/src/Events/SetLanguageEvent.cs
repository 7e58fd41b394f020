using Prism.Events;

namespace Cores.Events
{
    /// <summary>
    /// 切换语言。
    /// </summary>
    public class SetLanguageEvent : PubSubEvent
    {
        /// <summary>
        /// 切换语言。
        /// </summary>
        public SetLanguageEvent()
        {

        }
    }
}
