/*
 * Prism pub-sub event that carries StateEventArg payloads between publishers and subscribers.
 */
using Application.Share.Models;
using Prism.Events;

namespace Application.Share.Events
{
    public class StateEvent : PubSubEvent<StateEventArg>
    {
    }
}
