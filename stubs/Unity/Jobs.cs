// Stands in for Unity's job system (Unity.Jobs, UnityEngine.Jobs) and Unity.Collections: a scheduled job
// runs at once on the calling thread, so its results are ready when Schedule returns.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// NativeArray here only wraps a managed array and never reads its Allocator argument, unlike
    /// Unity, where the allocator decides which memory the native array lives in and how long it
    /// may last.
    /// </summary>
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        T[] m_Array;

        public NativeArray(int length, Allocator allocator) { m_Array = new T[length]; }
        public NativeArray(T[] array, Allocator allocator) { m_Array = (T[])array.Clone(); }

        // A view of memory owned elsewhere (a texture's raw data).
        internal NativeArray(T[] array, bool alias) { m_Array = array; }

        public bool IsCreated { get { return m_Array != null; } }
        public int Length { get { return m_Array.Length; } }

        public T this[int index] { get { return m_Array[index]; } set { m_Array[index] = value; } }

        public void CopyFrom(T[] array)
        {
            if (array.Length != m_Array.Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(array, m_Array, array.Length);
        }

        public T[] ToArray() { return (T[])m_Array.Clone(); }

        public void Dispose()
        {
            if (m_Array == null) throw new ObjectDisposedException("The NativeArray has been deallocated");
            m_Array = null;
        }

        public IEnumerator<T> GetEnumerator() { return ((IEnumerable<T>)m_Array).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        /// <summary>
        /// Always true in this stub, while Unity's handle reports false until the scheduled work
        /// has finished.
        /// </summary>
        public bool IsCompleted { get { return true; } }

        // The job already ran when it was scheduled.
        public void Complete() { }
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>
        /// The batch count and dependsOn are ignored here, and indices run one after another in
        /// ascending order, an order Unity's worker threads do not promise.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return new JobHandle();
        }
    }
}

namespace UnityEngine.Jobs
{
    using Unity.Jobs;

    public struct TransformAccess
    {
        readonly Transform m_Transform;

        internal TransformAccess(Transform transform) { m_Transform = transform; }

        public Vector3 position { get { return m_Transform.position; } set { m_Transform.position = value; } }
        public Quaternion rotation { get { return m_Transform.rotation; } set { m_Transform.rotation = value; } }
        public Vector3 localPosition { get { return m_Transform.localPosition; } set { m_Transform.localPosition = value; } }
        public Quaternion localRotation { get { return m_Transform.localRotation; } set { m_Transform.localRotation = value; } }
        public Vector3 localScale { get { return m_Transform.localScale; } set { m_Transform.localScale = value; } }
    }

    public struct TransformAccessArray : IDisposable
    {
        Transform[] m_Transforms;

        public TransformAccessArray(Transform[] transforms, int desiredJobCount = -1) { m_Transforms = (Transform[])transforms.Clone(); }

        public bool isCreated { get { return m_Transforms != null; } }
        public int length { get { return m_Transforms.Length; } }
        public Transform this[int index] { get { return m_Transforms[index]; } set { m_Transforms[index] = value; } }

        public void Dispose() { m_Transforms = null; }
    }

    public interface IJobParallelForTransform
    {
        void Execute(int index, TransformAccess transform);
    }

    public static class IJobParallelForTransformExtensions
    {
        // Destroyed or missing transforms are skipped, as Unity's job skips them.
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default) where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++)
            {
                Transform t = transforms[i];
                if (t) jobData.Execute(i, new TransformAccess(t));
            }
            return new JobHandle();
        }
    }
}
