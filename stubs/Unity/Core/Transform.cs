// Stands in for Unity: UnityEngine.Transform and RectTransform (the hierarchy, and local/world poses with real maths).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        public bool hasChanged { get; set; }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; hasChanged = true; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        /// <summary>
        /// lossyScale and root are internal here, though Unity's Transform has both as public
        /// properties.
        /// </summary>
        internal Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        internal Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
        public int childCount { get { return m_Children.Count; } }

        public void SetParent(Transform p) { SetParent(p, true); }

        // worldPositionStays keeps the world pose; otherwise the local pose is kept under the new parent.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_Parent) return;
            for (Transform t = p; t != null; t = t.m_Parent)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot set the parent of '" + name + "' to one of its own children.");
                    return;
                }
            }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            Siblings().Remove(this);
            m_Parent = p;
            Siblings().Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScale = p == null ? ws : Divide(ws, p.lossyScale);
            }
            hasChanged = true;
            Host.SyncTree(gameObject);
        }

        // The list this transform sits in: its parent's children, or the scene's roots.
        List<Transform> Siblings()
        {
            if (m_Parent != null) return m_Parent.m_Children;
            return gameObject.m_Asset ? new List<Transform>() : Host.s_Roots;
        }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here, where Unity
        /// throws UnityException.
        /// </summary>
        public Transform GetChild(int index) { return m_Children[index]; }

        public int GetSiblingIndex() { return System.Math.Max(0, Siblings().IndexOf(this)); }

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = Siblings();
            list.Remove(this);
            list.Insert(System.Math.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            List<Transform> list = Siblings();
            list.Remove(this);
            list.Insert(0, this);
        }

        public void SetAsLastSibling()
        {
            List<Transform> list = Siblings();
            list.Remove(this);
            list.Add(this);
        }

        // Over a copy of the children, so the loop body may reparent or destroy them.
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? q : m_Parent.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(m_LocalRotation) * (q - m_LocalPosition), m_LocalScale);
        }

        /// <summary>
        /// Unity also has Vector3 overloads of TransformDirection and TransformVector; this stub
        /// has only the x, y, z ones.
        /// </summary>
        public Vector3 TransformDirection(float x, float y, float z) { return rotation * new Vector3(x, y, z); }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        public Vector3 TransformVector(float x, float y, float z)
        {
            Vector3 q = m_LocalRotation * Vector3.Scale(m_LocalScale, new Vector3(x, y, z));
            return m_Parent == null ? q : m_Parent.TransformVector(q.x, q.y, q.z);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 q = m_Parent == null ? vector : m_Parent.InverseTransformVector(vector);
            return Divide(Quaternion.Inverse(m_LocalRotation) * q, m_LocalScale);
        }

        /// <summary>
        /// Unity has other Rotate overloads, such as Euler angles or no Space argument; only this
        /// one is here.
        /// </summary>
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        // Set from a prefab file's RectTransform entry (fields "m_AnchoredPosition", "m_Rect").
        [SerializeField] internal Vector2 m_AnchoredPosition;
        [SerializeField] internal Rect m_Rect;

        /// <summary>
        /// Setting anchoredPosition only stores the field: localPosition and rect stay unchanged,
        /// whereas in Unity the anchored position moves the transform.
        /// </summary>
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
        /// <summary>
        /// Fixed from the prefab data, while Unity computes rect from anchors, sizeDelta and pivot,
        /// which this stub lacks.
        /// </summary>
        public Rect rect { get { return m_Rect; } }
    }
}
