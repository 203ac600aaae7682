// Stands in for Unity: Resources and AssetBundle, reading the plain text form in which the game's prefabs, views
// and bundles ship (JSON, read with Newtonsoft.Json).
//
// A resource "Prefab/Items/Gun" is the file <Application.dataPath>/Resources/Prefab/Items/Gun.json ('\' and '/'
// both separate folders), holding one GameObject:
//   { "name": "Gun", "active": true, "tag": "Untagged", "layer": 0, "static": false,
//     "position": [0, 0, 0], "rotation": [0, 90, 0], "scale": [1, 1, 1],        (local; rotation in Euler degrees)
//     "components": [ { "type": "LanvaTor.Entities.ShGun", "enabled": true, "fields": { "value": 150,
//                        "muzzle": { "$ref": "Model/Muzzle" }, "ammo": { "$prefab": "Prefab/Items/Ammo" } } } ],
//     "children": [ { "name": "Model", ... same form ... } ] }
// Every key may be left out (name: the file's name). "type" is a full type name looked up in every loaded
// assembly; a "UnityEngine.RectTransform" entry makes the object's transform a RectTransform (fields
// "m_AnchoredPosition", "m_Rect"). A field (or settable property) takes a JSON value converted to its type (Unity
// structs as objects: {"x":1,"y":2,"z":3}), {"$ref": "Child/Path"} (the object at that path under the file's root,
// "" for the root: the GameObject, its Transform or its component of the field's type), or {"$prefab": "path"}
// (another resource, loaded with the field's type); arrays and lists take arrays of these.
// An event field (Button "m_OnClick", "onValueChanged", ...) takes {"$listeners": [{"target": "Child/Path",
// "type": "Full.Component.Type" (optional), "method": "Name", "arg": value (optional)}]}: Unity's persistent
// listeners, kept by Instantiate; without "arg" the method takes the event's own argument, or none.
// A resource of another Object type (e.g. a Material) is { "type": "UnityEngine.Material", "name": ..., "fields": {...} }.
// An asset bundle file is { "assets": [ GameObject, ... ] }.
// Loaded GameObjects are inactive templates kept out of the scene: they get no messages until instantiated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        // Every resource of type T in the folder and its subfolders.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, Normalize(path));
            if (!Directory.Exists(dir)) return new T[0];
            var list = new List<T>();
            foreach (string file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string relative = Path.GetRelativePath(Root, file);
                if (Load(relative.Substring(0, relative.Length - 5), typeof(T)) is T t) list.Add(t);
            }
            return list.ToArray();
        }

        // A missing file gives null, as in Unity; a resource is read once and then shared.
        internal static Object Load(string path, Type type)
        {
            string key = Normalize(path);
            if (!s_Cache.TryGetValue(key, out Object asset) || !asset)
            {
                string file = Path.Combine(Root, key + ".json");
                if (!File.Exists(file)) return null;
                try { asset = PrefabLoader.Read(JObject.Parse(File.ReadAllText(file)), Path.GetFileName(key), (k, o) => s_Cache[key] = o); }
                catch (Exception e)
                {
                    Debug.LogError("[RES] Cannot read " + file + ": " + e.Message);
                    return null;
                }
            }
            return PrefabLoader.As(asset, type);
        }

        static string Normalize(string path) { return path.Replace('\\', '/').Trim('/'); }
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        readonly List<Object> m_Assets = new List<Object>();

        // Null (with an error) when the file is missing or is not a bundle, as in Unity.
        public static AssetBundle LoadFromFile(string path)
        {
            try
            {
                var bundle = new AssetBundle { m_Name = Path.GetFileName(path) };
                foreach (JObject asset in JObject.Parse(File.ReadAllText(path))["assets"])
                {
                    bundle.m_Assets.Add(PrefabLoader.Read(asset, Path.GetFileNameWithoutExtension(path), null));
                }
                s_Loaded.Add(bundle);
                return bundle;
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to read AssetBundle " + path + ": " + e.Message);
                return null;
            }
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return m_Assets.Select(a => PrefabLoader.As(a, typeof(T))).OfType<T>().ToArray();
        }

        // With unloadAllObjects the assets read from the bundles are destroyed too.
        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle bundle in s_Loaded)
            {
                if (unloadAllObjects)
                {
                    foreach (Object asset in bundle.m_Assets) Host.DestroyNow(asset);
                }
                bundle.m_Destroyed = true;
            }
            s_Loaded.Clear();
        }
    }

    internal static class PrefabLoader
    {
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        // The loaded asset as the asked type: the GameObject, its Transform or one of its components, or the
        // object itself.
        internal static Object As(Object asset, Type type)
        {
            if (asset is GameObject go && !typeof(GameObject).IsAssignableFrom(type)) return ObjectFor(go, type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static Object ObjectFor(GameObject go, Type type)
        {
            if (go == null) return null;
            if (type.IsInstanceOfType(go)) return go;
            return go.GetComponent(type);
        }

        // onCreated sees the asset before its fields are read, so that files may refer to each other.
        internal static Object Read(JObject json, string defaultName, Action<string, Object> onCreated)
        {
            if (json["type"] != null && json["components"] == null)
            {
                Type type = FindType((string)json["type"]);
                var obj = (Object)Cloner.New(type);
                obj.m_Name = (string)json["name"] ?? defaultName;
                onCreated?.Invoke(defaultName, obj);
                SetFields(obj, json["fields"] as JObject, null);
                return obj;
            }
            var pending = new List<(Component, JObject)>();
            GameObject root = Build(json, defaultName, pending);
            onCreated?.Invoke(defaultName, root);
            foreach (var (component, fields) in pending)
            {
                SetFields(component, fields, root);
                if (component.GetType().Assembly != typeof(Object).Assembly) Cloner.FillNulls(component, 0);
            }
            return root;
        }

        static GameObject Build(JObject json, string defaultName, List<(Component, JObject)> pending)
        {
            var components = json["components"] as JArray ?? new JArray();
            Type transformType = components.Any(c => (string)c["type"] == "UnityEngine.RectTransform") ? typeof(RectTransform) : typeof(Transform);
            var go = new GameObject((string)json["name"] ?? defaultName, true, transformType);
            go.m_ActiveSelf = (bool?)json["active"] ?? true;
            go.tag = (string)json["tag"] ?? "Untagged";
            go.layer = (int?)json["layer"] ?? 0;
            go.isStatic = (bool?)json["static"] ?? false;
            Transform t = go.transform;
            if (json["position"] is JArray p) t.m_LocalPosition = new Vector3((float)p[0], (float)p[1], (float)p[2]);
            if (json["rotation"] is JArray r) t.m_LocalRotation = Quaternion.Euler(new Vector3((float)r[0], (float)r[1], (float)r[2]));
            if (json["scale"] is JArray s) t.m_LocalScale = new Vector3((float)s[0], (float)s[1], (float)s[2]);

            foreach (JObject entry in components)
            {
                Type type = FindType((string)entry["type"]);
                if (type == null)
                {
                    Debug.LogError("[RES] Unknown component type " + entry["type"] + " on " + go.name);
                    continue;
                }
                Component c = typeof(Transform).IsAssignableFrom(type) ? t : go.AddComponentInternal(type);
                if (c is Behaviour b) b.m_Enabled = (bool?)entry["enabled"] ?? true;
                if (entry["fields"] is JObject fields) pending.Add((c, fields));
                else pending.Add((c, new JObject()));
            }
            if (json["children"] is JArray children)
            {
                foreach (JObject child in children)
                {
                    Build(child, "GameObject", pending).transform.SetParent(t, false);
                }
            }
            return go;
        }

        static Type FindType(string name)
        {
            lock (s_Types)
            {
                if (name == null) return null;
                if (s_Types.TryGetValue(name, out Type cached)) return cached;
                Type found = null;
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found = asm.GetType(name, false);
                    if (found != null) break;
                }
                if (found != null) s_Types[name] = found;
                return found;
            }
        }

        static void SetFields(object target, JObject fields, GameObject root)
        {
            if (fields == null) return;
            foreach (var pair in fields)
            {
                MemberInfo member = FindMember(target.GetType(), pair.Key);
                if (member is FieldInfo f) f.SetValue(target, Convert(pair.Value, f.FieldType, root));
                else if (member is PropertyInfo p) p.SetValue(target, Convert(pair.Value, p.PropertyType, root));
                else Debug.LogError("[RES] " + target.GetType().FullName + " has no field " + pair.Key);
            }
        }

        static MemberInfo FindMember(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags);
                if (f != null) return f;
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static object Convert(JToken value, Type type, GameObject root)
        {
            if (value.Type == JTokenType.Null) return null;
            if (value is JObject o)
            {
                if (o["$ref"] != null)
                {
                    GameObject go = Find(root, (string)o["$ref"]);
                    if (go == null) Debug.LogError("[RES] No object at " + o["$ref"] + " in " + root?.name);
                    return ObjectFor(go, type);
                }
                if (o["$prefab"] != null) return Resources.Load((string)o["$prefab"], type);
                if (o["$listeners"] is JArray calls) return Listeners(calls, type, root);
            }
            if (value is JArray a && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                foreach (JToken item in a) list.Add(Convert(item, et, root));
                if (!type.IsArray) return list;
                Array array = Array.CreateInstance(et, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            s_Root = root;
            return value.ToObject(type, s_Serializer);
        }

        // Values nested in plain serialized classes (e.g. a job's rank items) hold the same $ref/$prefab links.
        [ThreadStatic] static GameObject s_Root;
        static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = UnityContractResolver.Settings.ContractResolver,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new LinkConverter() },
        });

        sealed class LinkConverter : JsonConverter
        {
            public override bool CanWrite => false;
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token is JObject o && (o["$ref"] != null || o["$prefab"] != null)) return Convert(token, objectType, s_Root);
                if (token.Type != JTokenType.Null) Debug.LogError("[RES] A " + objectType.Name + " needs a $ref or $prefab link");
                return null;
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
        }

        // The event with its persistent calls: the method on the first of the object and its components (of the
        // given type) that has it.
        static object Listeners(JArray calls, Type type, GameObject root)
        {
            var e = (UnityEventBase)Cloner.New(type);
            Type[] eventArgs = Type.EmptyTypes;
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(UnityEvent<>)) eventArgs = t.GetGenericArguments();
            }
            foreach (JObject call in calls)
            {
                GameObject go = Find(root, (string)call["target"] ?? "");
                Type only = FindType((string)call["type"]);
                string name = (string)call["method"];
                JToken arg = call["arg"];
                Object target = null;
                MethodInfo method = null;
                foreach (Object candidate in go == null ? new Object[0] : new Object[] { go }.Concat(go.m_Components))
                {
                    if (only != null && !only.IsInstanceOfType(candidate)) continue;
                    MethodInfo[] named = candidate.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == name).ToArray();
                    method = arg != null
                        ? named.FirstOrDefault(m => m.GetParameters().Length == 1)
                        : named.FirstOrDefault(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(eventArgs)) ?? named.FirstOrDefault(m => m.GetParameters().Length == 0);
                    if (method == null) continue;
                    target = candidate;
                    break;
                }
                if (method == null)
                {
                    Debug.LogError("[RES] No method " + name + " at " + call["target"] + " in " + root?.name);
                    continue;
                }
                object[] args = arg != null ? new[] { Convert(arg, method.GetParameters()[0].ParameterType, root) } : method.GetParameters().Length == 0 ? new object[0] : null;
                e.m_PersistentCalls.Add(new UnityEventBase.PersistentCall { target = target, method = method, args = args });
            }
            return e;
        }

        // "A/B" is the child B of the root's child A; "" is the root.
        static GameObject Find(GameObject root, string path)
        {
            if (root == null) return null;
            Transform t = root.transform;
            foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                t = t.m_Children.FirstOrDefault(c => c.gameObject.m_Name == part);
                if (t == null) return null;
            }
            return t.gameObject;
        }
    }
}
