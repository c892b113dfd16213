// Stand-in for Prism's event aggregator (Prism is not served here): one event object per type,
// whose Publish calls every subscriber on the publisher's thread.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            if (!events.TryGetValue(typeof(TEventType), out object existing))
            {
                existing = new TEventType();
                events.Add(typeof(TEventType), existing);
            }
            return (TEventType)existing;
        }
    }

    public class PubSubEvent
    {
        private readonly List<Action> subscribers = new List<Action>();

        /// <summary>
        /// Subscribe keeps a strong reference to each action and returns nothing, whereas Prism's
        /// Subscribe returns a SubscriptionToken and by default holds subscribers through weak
        /// references.
        /// </summary>
        public void Subscribe(Action action) => subscribers.Add(action);

        public void Publish()
        {
            foreach (Action action in subscribers.ToArray())
            {
                action();
            }
        }
    }

    public class PubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action) => subscribers.Add(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in subscribers.ToArray())
            {
                action(payload);
            }
        }
    }
}
