using System.Collections.Generic;

namespace LanvaTor.Collections
{
    /// <summary>
    /// Represents a pool of typed arrays.
    /// </summary>
    public abstract class ArrayPool<T> where T : class
    {
        /// <summary>
        /// Arrays are reused first in, first out, whatever their length.
        /// </summary>
        private readonly Queue<T> queue = new Queue<T>();

        /// <summary>
        /// Creates a new array of the specified size when no arrays are available.
        /// </summary>
        protected abstract T Create(int size);

        /// <summary>
        /// Gets an available array, or creates a new one.
        /// </summary>
        public T Get(int size)
        {
            // A pooled array is returned without checking its length, so it may be smaller or
            // larger than size; only a newly created array has exactly size elements.
            if (queue.Count > 0) return queue.Dequeue();
            else return Create(size);
        }

        /// <summary>
        /// Returns an array that is no longer used.
        /// </summary>
        public void Return(T obj)
        {
            // Null is dropped silently. The same array returned twice is queued twice, and could
            // then be handed to two callers.
            if (obj != null) queue.Enqueue(obj);
        }
    }

    /// <summary>
    /// Represents an array pool with byte[] type.
    /// </summary>
    public class ByteArrayPool : ArrayPool<byte[]>
    {
        /// <summary>
        /// Represents the only instance class.
        /// </summary>
        public static readonly ByteArrayPool Instance = new ByteArrayPool();

        protected override byte[] Create(int size)
        {
            return new byte[size];
        }
    }

    /// <summary>
    /// Represents an array pool with float[] type.
    /// </summary>
    public class FloatArrayPool : ArrayPool<float[]>
    {
        /// <summary>
        /// Represents the only instance class.
        /// </summary>
        public static readonly FloatArrayPool Instance = new FloatArrayPool();

        protected override float[] Create(int size)
        {
            return new float[size];
        }
    }
}
