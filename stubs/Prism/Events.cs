// Stands in for Prism.Core 7.2 events: EventAggregator and PubSubEvent (subscribers run on the publishing thread,
// held by weak reference as Prism does by default).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        private class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Strong;
            public WeakReference Target;
            public MethodInfo Method;
            public Type DelegateType;

            public Delegate Get() => Strong ?? (Target.Target is object t ? Method.CreateDelegate(DelegateType, t) : null);
        }

        private readonly List<Subscription> subscriptions = new List<Subscription>();

        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            var subscription = new Subscription { Token = new SubscriptionToken(), DelegateType = action.GetType() };
            if (action.Target == null)
            {
                subscription.Strong = action;
            }
            else
            {
                subscription.Target = new WeakReference(action.Target);
                subscription.Method = action.Method;
            }
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        // The live subscribers; the collected ones are dropped.
        protected List<Delegate> InternalGetSubscribers()
        {
            var live = new List<Delegate>();
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s =>
                {
                    var d = s.Get();
                    if (d != null)
                    {
                        live.Add(d);
                    }
                    return d == null;
                });
            }
            return live;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => s.Token == token);
            }
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in InternalGetSubscribers())
            {
                action(payload);
            }
        }
    }
}
