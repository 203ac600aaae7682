/*
 * Keeps a time-stamped log of items, taken from Unity's Time.time, and reports when one item was
 * added more than Limit times within the last Timeout seconds. Callers Add each occurrence and
 * then ask OverLimit, which also drops expired entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Collections
{
    /// <summary>
    /// Represents a queue with a maximum limit for each unique element and an expiration time for each unique element.
    /// </summary>
    public class LimitQueue<T>
    {
        private int Limit { get; set; }
        private float Timeout { get; set; }
        private Queue<KeyValuePair<T, float>> Items { get; set; } = new Queue<KeyValuePair<T, float>>();

        public LimitQueue(int limit, float timeout)
        {
            Limit = limit;
            Timeout = timeout;
        }

        public void Add(T item)
        {
            Items.Enqueue(new KeyValuePair<T, float>(item, Time.time));
        }

        public bool OverLimit(T item)
        {
            // Example: Limit 2, Timeout 5, x added at t=1, 2 and 3. At t=4 the count reaches 3, so
            // OverLimit returns true. At t=6.5 the t=1 entry is purged, the count is 2, and it
            // returns false.
            var ago = Time.time - Timeout;

            while (Items.Count > 0)
            {
                var peek = Items.Peek();
                if (peek.Value >= ago) break;
                Items.Dequeue();
            }

            int count = 0;

            foreach (var i in Items)
            {
                if (i.Key.Equals(item))
                {
                    count++;

                    if (count > Limit)
                        return true;
                }
            }

            return false;
        }
    }
}
