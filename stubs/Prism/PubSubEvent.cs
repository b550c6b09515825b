// Stand-in for Prism's Prism.Events.PubSubEvent. The program imports Prism.Events but calls none of it yet;
// this event is the namespace's one type.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public class PubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action) => _subscribers.Add(action);

        public void Publish(TPayload payload) => _subscribers.ForEach(action => action(payload));
    }
}
