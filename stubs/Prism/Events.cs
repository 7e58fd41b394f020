// Stand-in for the Prism library, written from the repo's callers: the event aggregator
// (Prism.Events). Subscribers are held weakly unless asked to be kept alive; filters run on the
// publisher thread; handlers run on the publisher thread, the thread pool or the UI context.
using System.Reflection;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread,
    }

    /// <summary>
    /// The token is empty here, and the events have no Unsubscribe, so a subscription ends only
    /// when its weakly held target is collected. In Prism the token is IDisposable, and disposing
    /// it removes the subscription.
    /// </summary>
    public sealed class SubscriptionToken
    {
    }

    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new();
        private readonly SynchronizationContext? _uiContext = SynchronizationContext.Current;

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var e))
                    _events[typeof(TEvent)] = e = new TEvent { UIContext = _uiContext };
                return (TEvent)e;
            }
        }
    }

    /// <summary>A delegate held strongly, or by a weak reference to its target.</summary>
    internal sealed class DelegateReference
    {
        private readonly Delegate? _strong;
        private readonly WeakReference? _target;
        private readonly MethodInfo _method;
        private readonly Type _type;

        public DelegateReference(Delegate d, bool keepAlive)
        {
            _method = d.Method;
            _type = d.GetType();
            if (keepAlive || d.Target == null) _strong = d;
            else _target = new WeakReference(d.Target);
        }

        public Delegate? Get()
        {
            if (_strong != null) return _strong;
            var target = _target!.Target;
            return target == null ? null : Delegate.CreateDelegate(_type, target, _method);
        }
    }

    internal sealed record Subscription(SubscriptionToken Token, DelegateReference Action, DelegateReference? Filter, ThreadOption Option);

    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new();

        internal SynchronizationContext? UIContext { get; set; }

        private protected SubscriptionToken Add(Delegate action, ThreadOption option, bool keepAlive, Delegate? filter)
        {
            var token = new SubscriptionToken();
            var filterRef = filter == null ? null : new DelegateReference(filter, keepAlive);
            lock (_subscriptions) _subscriptions.Add(new Subscription(token, new DelegateReference(action, keepAlive), filterRef, option));
            return token;
        }

        /// <summary>Calls the live subscribers of a snapshot taken now; drops those whose target was collected.</summary>
        private protected void Raise(Action<Delegate> invoke, Func<Delegate, bool>? accepts)
        {
            Subscription[] snapshot;
            lock (_subscriptions) snapshot = _subscriptions.ToArray();
            foreach (var s in snapshot)
            {
                var action = s.Action.Get();
                var filter = s.Filter?.Get();
                if (action == null || (s.Filter != null && filter == null))
                {
                    lock (_subscriptions) _subscriptions.Remove(s);
                    continue;
                }
                if (filter != null && accepts != null && !accepts(filter)) continue;
                switch (s.Option)
                {
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => invoke(action));
                        break;
                    // Without a UI context, UIThread handlers run on the publisher thread here.
                    // Prism's Subscribe throws InvalidOperationException when the aggregator was
                    // not created on the UI thread.
                    case ThreadOption.UIThread when UIContext != null:
                        UIContext.Post(_ => invoke(action), null);
                        break;
                    default:
                        invoke(action);
                        break;
                }
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Add(action, ThreadOption.PublisherThread, false, null);

        public void Publish() => Raise(a => ((Action)a)(), null);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
            => Subscribe(action, ThreadOption.PublisherThread, false, null);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
            => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);

        public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter)
            => Subscribe(action, ThreadOption.PublisherThread, false, filter);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload>? filter)
            => Add(action, threadOption, keepSubscriberReferenceAlive, filter);

        public void Publish(TPayload payload)
            => Raise(a => ((Action<TPayload>)a)(payload), f => ((Predicate<TPayload>)f)(payload));
    }
}
