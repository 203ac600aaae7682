// Stands in for Unity: UnityEngine.JsonUtility over Newtonsoft.Json, with Unity's rules: public and [SerializeField]
// fields only (no properties), objects made without running a constructor when the type has no parameterless one.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return obj == null ? "" : JsonConvert.SerializeObject(obj, UnityContractResolver.Settings); }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            // Newtonsoft accepts a top-level array or primitive here, while Unity's JsonUtility
            // reads only a JSON object into a plain class or struct.
            return JsonConvert.DeserializeObject(json, type, UnityContractResolver.Settings);
        }
    }

    internal sealed class UnityContractResolver : DefaultContractResolver
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>(Cloner.SerializedFields(objectType));
            if (members.Count == 0 && objectType.IsValueType && objectType.Assembly == typeof(Object).Assembly)
            {
                // An engine struct keeping its values private (e.g. Rect): its settable public properties.
                foreach (PropertyInfo p in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0) members.Add(p);
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (!objectType.IsValueType && !objectType.IsAbstract && !objectType.IsInterface)
            {
                contract.DefaultCreator = () => Cloner.New(objectType);
                contract.DefaultCreatorNonPublic = false;
            }
            return contract;
        }
    }
}
