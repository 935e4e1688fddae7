/*
 * Maps event names to multicast handlers. Subscribe chains each new handler after the earlier
 * ones, so subscribing the same handler twice runs it twice. Invoke on a name with no subscribers
 * does nothing.
 */
using System;
using System.Collections.Concurrent;

namespace ZalmeNo
{
    public class EventManager
    {
        private readonly ConcurrentDictionary<string, Action<object>> _handlers = new ConcurrentDictionary<string, Action<object>>();

        public void Subscribe(string name, Action<object> handler)
        {
            _handlers.AddOrUpdate(name, handler, (_, handlers) => handlers + handler);
        }

        public void Invoke(string name, object arg)
        {
            if (_handlers.TryGetValue(name, out var handlers))
                handlers(arg);
        }
    }
}
