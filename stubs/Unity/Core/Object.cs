// Stands in for Unity: UnityEngine.Object (name, null-when-destroyed, Destroy, Instantiate, DontDestroyOnLoad).
using System;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        internal string m_Name = "";

        // A component shares its GameObject's name, as in Unity.
        public string name
        {
            get { return this is Component c && c.gameObject != null ? c.gameObject.m_Name : m_Name; }
            set { if (this is Component c && c.gameObject != null) c.gameObject.m_Name = value; else m_Name = value; }
        }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }

        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        // Deferred to the end of the frame (or t seconds later).
        public static void Destroy(Object obj, float t)
        {
            if (obj) Host.DestroyLater(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj) Host.DestroyNow(obj);
        }

        // Keeps the object's root across SceneManager.LoadScene.
        public static void DontDestroyOnLoad(Object target)
        {
            // Only a GameObject or a component has an effect in this stub, and any other Object
            // passed in is ignored, whereas Unity also keeps such an object, for example a
            // Material or a ScriptableObject, across a scene load.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.m_DontDestroy = true;
        }

        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, 0, default, default); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace ? 2 : 1, default, default); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, 3, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, 3, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }
    }
}
