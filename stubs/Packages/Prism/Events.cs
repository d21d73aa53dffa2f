// Stand-in for Prism.Core (not served here): the event aggregator, PubSubEvent(<T>) and subscriptions
// (publisher/UI/background thread, filters, weak or strong references to the subscriber).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        internal Action<Action> UiDispatcher;

        public EventAggregator()
        {
            var context = SynchronizationContext.Current;
            if (context != null)
                UiDispatcher = a => context.Post(_ => a(), null);
        }

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var e))
                    _events[typeof(TEventType)] = e = new TEventType { Aggregator = this };
                return (TEventType)e;
            }
        }
    }

    public class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        readonly Guid _id = Guid.NewGuid();
        Action<SubscriptionToken> _unsubscribe;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction) { _unsubscribe = unsubscribeAction; }

        public bool Equals(SubscriptionToken other) => other != null && other._id == _id;
        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);
        public override int GetHashCode() => _id.GetHashCode();

        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }

    public abstract class EventBase
    {
        // One subscriber: the delegate (held strongly, or through a weak reference to its target), its thread and filter.
        protected sealed class Subscription
        {
            readonly Delegate _strong;
            readonly WeakReference _target;
            readonly MethodInfo _method;
            readonly Type _delegateType;
            public ThreadOption Thread;
            public Delegate Filter;
            public SubscriptionToken Token;

            public Subscription(Delegate action, bool keepAlive)
            {
                if (keepAlive || action.Target == null)
                    _strong = action;
                else
                {
                    _target = new WeakReference(action.Target);
                    _method = action.Method;
                    _delegateType = action.GetType();
                }
            }

            public Delegate Action
            {
                get
                {
                    if (_strong != null)
                        return _strong;
                    var target = _target.Target;
                    return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
                }
            }
        }

        readonly List<Subscription> _subscriptions = new List<Subscription>();
        internal EventAggregator Aggregator;

        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption thread, bool keepAlive, Delegate filter)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var s = new Subscription(action, keepAlive) { Thread = thread, Filter = filter, Token = new SubscriptionToken(Unsubscribe) };
            lock (_subscriptions) _subscriptions.Add(s);
            return s.Token;
        }

        protected void InternalPublish(object[] arguments)
        {
            List<(Subscription s, Delegate action)> live;
            lock (_subscriptions)
            {
                live = _subscriptions.Select(s => (s, s.Action)).ToList();
                _subscriptions.RemoveAll(s => live.Any(l => l.s == s && l.Item2 == null));
            }
            foreach (var (s, action) in live)
            {
                if (action == null)
                    continue;
                if (s.Filter != null && !(bool)s.Filter.DynamicInvoke(arguments))
                    continue;
                Action run = () => action.DynamicInvokeUnwrapped(arguments);
                switch (s.Thread)
                {
                    // Without a UI dispatcher, a UIThread subscriber runs on the publisher's
                    // thread here. Prism instead throws InvalidOperationException at Subscribe
                    // when the aggregator was not built on a thread with a synchronization
                    // context.
                    case ThreadOption.UIThread when Aggregator?.UiDispatcher != null:
                        Aggregator.UiDispatcher(run);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(run);
                        break;
                    default:
                        run();
                        break;
                }
            }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token.Equals(token));
        }
    }

    static class DelegateInvoke
    {
        public static void DynamicInvokeUnwrapped(this Delegate d, object[] arguments)
        {
            try { d.DynamicInvoke(arguments); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    /// <summary>
    /// Only Subscribe, Publish and token-based Unsubscribe exist here, so a subscriber can only be
    /// removed through its token. Prism's PubSubEvent also has Unsubscribe(Action) and Contains
    /// overloads, and PubSubEvent&lt;TPayload&gt; below has the same gap.
    /// </summary>
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false) =>
            InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive, null);

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) =>
            InternalSubscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);

        public virtual void Publish() => InternalPublish(Array.Empty<object>());

    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null) =>
            InternalSubscribe(action, threadOption, keepSubscriberReferenceAlive, filter);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) =>
            InternalSubscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);

        public virtual void Publish(TPayload payload) => InternalPublish(new object[] { payload });

    }
}
