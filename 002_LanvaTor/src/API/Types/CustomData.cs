/*
 * A string-keyed bag of arbitrary objects that raises OnDataUpdate on every write through
 * AddOrUpdate or the indexer. Reads return the stored object unchanged if it already has the
 * requested type. Otherwise they use the caller's converter, or, when no converter is given,
 * serialize the object to JSON and deserialize it as the target type. OnUpdate registers typed
 * listeners for a single key on top of that event.
 */
using System;
using System.Collections.Generic;
using LanvaTor.API.Types.Interfaces;
using Newtonsoft.Json;

namespace LanvaTor.API.Types
{
    public class CustomData : ICustomData
    {
        public delegate void OnDataUpdateEvent(string key, object newData, object oldData);

        public event OnDataUpdateEvent OnDataUpdate;

        public Dictionary<string, object> Data { get; set; } = new();
        
        public object this[string key]
        {
            get
            {
                if (Data.TryGetValue(key, out var result))
                {
                    return result;
                }

                // A missing key and a key stored with a null value both read as null.
                return null;
            }
            set => AddOrUpdate(key, value);
        }

        public T FetchCustomData<T>(string key, Func<object, T> converter = null)
        {
            // A missing key returns default(T), for example 0 for int, and does not throw.
            if (!Data.TryGetValue(key, out var result))
            {
                return default;
            }

            if (result is T val) // Type is what we want
            {
                return val;
            }
            
            if (converter == null)
            {
                try
                {
                    // The JSON round trip handles cases such as a stored long 5 requested as int,
                    // which becomes "5" and then 5. A JsonException propagates to the caller.
                    return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(result));
                }
                catch (JsonException)
                {
                    throw;
                }
            }

            // A given converter is used only when the stored object is not already a T. Its
            // exceptions are not caught.
            return converter(result);
        }

        public bool TryFetchCustomData<T>(string key, out T data, Func<object, T> converter = null)
        {
            data = default(T);
            
            if (!Data.TryGetValue(key, out var result))
            {
                return false;
            }

            if (result is T val) // Type is what we want
            {
                data = val;
                return true;
            }
            
            if (converter == null)
            {
                try
                {
                    // Unlike FetchCustomData, a JsonException here is turned into a false result,
                    // and data keeps its default value.
                    data = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(result));
                    return true;
                }
                catch (JsonException)
                {
                    return false;
                }
            }

            data = converter(result);
            return true;
        }

        public void AddOrUpdate<T>(string key, T data)
        {
            // The event fires before the dictionary is written, so handlers still find the old
            // value in Data. On the first write for a key, oldData is null.
            OnDataUpdate?.Invoke(key, data, Data.TryGetValue(key, out var v) ? v : null);
            Data[key] = data;
        }

        public void OnUpdate<T>(string key, Action<T, T> onEvent)
        {
            // A blank key or a null callback is ignored silently, and no handler is attached.
            if (string.IsNullOrWhiteSpace(key) || onEvent == null) return;
            
            OnDataUpdate += (dataKey, newObj, oldObj) =>
            {
                if (key != dataKey) return;

                // Both the new and the old value are cast to T, so the listener's type must match
                // whatever is stored under that key.
                onEvent((T)newObj, (T)oldObj);
            };
        }

        /// <summary>
        /// Removal does not raise OnDataUpdate, so OnUpdate listeners are not told when a key goes
        /// away.
        /// </summary>
        public bool TryRemoveCustomData(string key)
        {
            if (!Data.ContainsKey(key))
            {
                return false;
            }

            Data.Remove(key);
            return true;
        }
    }
}
