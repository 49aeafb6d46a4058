// Stand-in for Microsoft.Practices.Prism.Events (Prism for WPF): the event aggregator and
// CompositePresentationEvent<T>, with only the members the OBTARO code calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public abstract class EventBase
    {
    }

    /// <summary>
    /// A payload event: Publish calls every subscriber synchronously on the publishing thread.
    /// Subscribers are held strongly (nothing in the code unsubscribes).
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
                _subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers)
                subscribers = _subscribers.ToArray();
            foreach (var subscriber in subscribers)
                subscriber(payload);
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Hands out one instance per event type, so publishers and subscribers meet on it.
    /// Register one EventAggregator as a singleton in the container.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}
