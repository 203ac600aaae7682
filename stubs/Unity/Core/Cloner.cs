// Stands in for Unity: the serializer behind Object.Instantiate (what a clone copies) and the field rules
// that JsonUtility and the prefab loader share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_CopyFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_SerializedFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();

        // mode 0: no parent, the original's world pose; 1: under parent, local pose kept; 2: under parent, world
        // pose kept; 3: at position/rotation (under parent if any).
        internal static Object Instantiate(Object original, Transform parent, int mode, Vector3 position, Quaternion rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.m_Name = original.m_Name + "(Clone)";
                return copy;
            }

            GameObject clone = CloneTree(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is Transform st) CopyTransform(st, (Transform)pair.Value);
                else if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
            }
            clone.m_Name = source.m_Name + "(Clone)";

            Transform t = clone.transform, src = source.transform;
            if (mode == 0 || mode == 2)
            {
                position = src.position;
                rotation = src.rotation;
            }
            if (parent != null) t.SetParent(parent, false);
            if (mode != 1)
            {
                t.position = position;
                t.rotation = rotation;
            }
            Host.Register(clone);
            return map[original];
        }

        // Creates the clone's objects and components (kept out of the scene until Host.Register).
        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.m_Name, true, source.transform.GetType());
            go.m_ActiveSelf = source.m_ActiveSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            go.isStatic = source.isStatic;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform) continue;
                Component copy = go.AddComponentInternal(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopyTransform(Transform src, Transform dst)
        {
            dst.m_LocalPosition = src.m_LocalPosition;
            dst.m_LocalRotation = src.m_LocalRotation;
            dst.m_LocalScale = src.m_LocalScale;
            if (src is RectTransform rs && dst is RectTransform rd)
            {
                rd.m_AnchoredPosition = rs.m_AnchoredPosition;
                rd.m_Rect = rs.m_Rect;
            }
        }

        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // What a clone copies: the serialized fields of the game's types, every field of the engine's own types
        // (their state is native in Unity). Delegates (runtime listeners) are never copied.
        static FieldInfo[] CopyFieldsOf(Type type)
        {
            lock (s_CopyFields)
            {
                if (s_CopyFields.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && !IsCoreBase(t); t = t.BaseType)
                {
                    bool engine = t.Assembly == Engine;
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        if (engine ? !f.IsLiteral && !NotSerialized(f) && !typeof(Delegate).IsAssignableFrom(f.FieldType) : IsSerialized(f))
                        {
                            list.Add(f);
                        }
                    }
                }
                return s_CopyFields[type] = list.ToArray();
            }
        }

        static bool IsCoreBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        // Unity's rule for a serialized field: public or [SerializeField], not [NonSerialized], not readonly, of a
        // type Unity serializes.
        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && !NotSerialized(f) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);
        }

        static bool NotSerialized(FieldInfo f) { return (f.Attributes & FieldAttributes.NotSerialized) != 0; }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (IsList(t)) return IsElementType(t.GetGenericArguments()[0]);
            // In this stub, any other type defined in the engine assembly counts as serializable.
            // Unity serializes only a fixed set of its built-in non-Object types, such as vectors,
            // colors, rects and curves, so a field of another engine type can pass this check and
            // be copied here where Unity would not serialize it.
            if (t.Assembly == Engine) return true;
            if (t.Assembly == typeof(object).Assembly || t.IsAbstract || t.IsInterface) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsElementType(Type t) { return !t.IsArray && !IsList(t) && IsSerializableType(t); }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // The serialized fields of a type, most derived first (JsonUtility, the prefab loader's null filling).
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_SerializedFields)
            {
                if (s_SerializedFields.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                var names = new HashSet<string>();
                for (Type t = type; t != null && t != typeof(object) && !IsCoreBase(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        bool ok = t.Assembly == Engine
                            ? !f.IsInitOnly && !NotSerialized(f) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                            : IsSerialized(f);
                        if (ok && names.Add(f.Name)) list.Add(f);
                    }
                }
                return s_SerializedFields[type] = list.ToArray();
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in CopyFieldsOf(src.GetType()))
            {
                bool fill = f.DeclaringType.Assembly != Engine;
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth, fill));
            }
        }

        // Objects inside the cloned hierarchy are re-pointed to their copies; arrays, lists and serializable
        // classes are copied; a null that Unity would serialize as a value comes back as an empty one.
        static object CopyValue(object v, Type type, Dictionary<Object, Object> map, int depth, bool fill)
        {
            if (v == null) return fill ? NewSerialized(type, depth) : null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Delegate) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 10 || (t.IsValueType && IsPlain(t))) return v;
            if (v is Array a)
            {
                Type et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum || (et.IsValueType && IsPlain(et))) return a.Clone();
                Array copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1, fill), i);
                return copy;
            }
            if (IsList(t))
            {
                Type et = t.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    if (!(e is Delegate)) copy.Add(CopyValue(e, et, map, depth + 1, fill));
                }
                return copy;
            }
            if (v is IEnumerable && t.Namespace == "System.Collections.Generic")
            {
                // Another collection held by an engine component (e.g. a dictionary): a copy of its own.
                try { return Activator.CreateInstance(t, v); }
                catch (MissingMethodException) { return v; }
            }
            if (t.Assembly == Engine || (t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false)))
            {
                object copy = t.IsValueType ? RuntimeHelpers.GetUninitializedObject(t) : New(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }

        // A struct holding no reference is copied as it is.
        static bool IsPlain(Type t)
        {
            lock (s_Plain)
            {
                if (s_Plain.TryGetValue(t, out bool known)) return known;
                bool plain = true;
                s_Plain[t] = true;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    if (!ft.IsPrimitive && !ft.IsEnum && !(ft.IsValueType && IsPlain(ft))) plain = false;
                }
                return s_Plain[t] = plain;
            }
        }

        // The value Unity's serializer gives a null field: "" for a string, an empty array or list, a new
        // serializable class; null for an Object reference.
        internal static object NewSerialized(Type type, int depth)
        {
            if (depth > 7 || typeof(Object).IsAssignableFrom(type) || type.IsValueType || !IsSerializableType(type)) return null;
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            object o = New(type);
            if (!IsList(type)) FillNulls(o, depth + 1);
            return o;
        }

        // Fills the null serialized fields of an object read from a prefab file, as Unity's serializer does.
        internal static void FillNulls(object o, int depth)
        {
            foreach (FieldInfo f in SerializedFields(o.GetType()))
            {
                if (f.DeclaringType.Assembly != Engine && f.GetValue(o) == null)
                {
                    f.SetValue(o, NewSerialized(f.FieldType, depth));
                }
            }
        }
    }
}
