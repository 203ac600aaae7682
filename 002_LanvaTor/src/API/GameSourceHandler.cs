using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LanvaTor.API
{
    /// <summary>
    /// Raises the game's events (the enums in API/Events) to the handlers registered for them, in
    /// the order they were added. A handler takes the arguments the event is raised with, e.g.
    /// Events.Movable.OnDeath gets the ShMovable.
    /// </summary>
    public static class GameSourceHandler
    {
        private static readonly Dictionary<Enum, List<Delegate>> handlers = new Dictionary<Enum, List<Delegate>>();

        public static void Add(Enum type, Delegate handler)
        {
            if (!handlers.TryGetValue(type, out var list))
            {
                handlers[type] = list = new List<Delegate>();
            }
            list.Add(handler);
        }

        public static void Call(Enum type, params object[] args)
        {
            if (handlers.TryGetValue(type, out var list))
            {
                // A copy, so a handler may add handlers while the event runs.
                foreach (var handler in list.ToArray())
                {
                    Invoke(handler, args, type.GetType().Name + "." + type);
                }
            }
        }

        /// <summary>
        /// Runs a handler whose parameters take these arguments. One with another parameter count
        /// is skipped with a warning, one whose types do not fit (e.g. a ShPlayer handler for any
        /// ShPhysical) is skipped, and one that throws is logged, so the others still run.
        /// </summary>
        internal static void Invoke(Delegate handler, object[] args, string eventName)
        {
            var parameters = handler.Method.GetParameters();
            if (parameters.Length != args.Length)
            {
                Debug.LogWarning($"[API] Handler {handler.Method.Name} of {eventName} takes {parameters.Length} arguments, not {args.Length}");
                return;
            }

            for (var i = 0; i < args.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (args[i] == null ? type.IsValueType && Nullable.GetUnderlyingType(type) == null : !type.IsInstanceOfType(args[i]))
                {
                    return;
                }
            }

            try
            {
                handler.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
