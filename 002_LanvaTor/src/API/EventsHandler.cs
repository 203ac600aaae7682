using System;
using System.Collections.Generic;

namespace LanvaTor.API
{
    /// <summary>
    /// Custom events raised by name: a client's TriggerEvent packet (sender, JSON arguments) and
    /// the map's triggers on enter and exit (entity, trigger identifier).
    /// </summary>
    public static class EventsHandler
    {
        private static readonly Dictionary<string, List<Delegate>> handlers = new Dictionary<string, List<Delegate>>();

        public static void Add(string eventName, Delegate handler)
        {
            if (!handlers.TryGetValue(eventName, out var list))
            {
                handlers[eventName] = list = new List<Delegate>();
            }
            list.Add(handler);
        }

        /// <summary>
        /// An event nobody handles is ignored: clients may name any event.
        /// </summary>
        public static void Call(string eventName, params object[] args)
        {
            if (handlers.TryGetValue(eventName, out var list))
            {
                foreach (var handler in list.ToArray())
                {
                    GameSourceHandler.Invoke(handler, args, eventName);
                }
            }
        }
    }
}
