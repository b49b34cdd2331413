// Stand-in for Microsoft.Practices.Prism.Events (outside code): one event object per event type,
// subscribers called in order on Publish, a token that unsubscribes when disposed.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var found))
                {
                    found = new TEventType();
                    _events.Add(typeof(TEventType), found);
                }
                return (TEventType)found;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                // The action is held by a strong reference, while Prism's Subscribe(action) holds
                // only a weak one by default, so here a subscriber stays alive until its token is
                // disposed.
                _subscribers.Add(action);
            }
            return new SubscriptionToken(() =>
            {
                lock (_subscribers)
                {
                    _subscribers.Remove(action);
                }
            });
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }

    public class SubscriptionToken : IDisposable
    {
        private Action _unsubscribe;

        public SubscriptionToken(Action unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            _unsubscribe?.Invoke();
            _unsubscribe = null;
        }
    }
}
