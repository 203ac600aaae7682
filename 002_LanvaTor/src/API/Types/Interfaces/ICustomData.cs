/*
 * Declares a keyed store of arbitrary objects. Reads are typed and can take an optional converter
 * from object, and writes add or update. Entries can be removed, and a callback that receives two
 * values of the key's type can be registered per key.
 */
using System;
using System.Collections.Generic;

namespace LanvaTor.API.Types.Interfaces
{
    public interface ICustomData
    {
        Dictionary<string, object> Data { get; set; }

        object this[string key] { get; set; }

        T FetchCustomData<T>(string key, Func<object, T> converter = null);

        bool TryFetchCustomData<T>(string key, out T data, Func<object, T> converter = null);

        void AddOrUpdate<T>(string key, T data);

        bool TryRemoveCustomData(string key);

        void OnUpdate<T>(string key, Action<T, T> onEvent);
    }
}
