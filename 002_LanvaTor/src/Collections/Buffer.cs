using UnityEngine;

namespace LanvaTor.Collections
{
    /// <summary>
    /// Represents an abstract game object buffer.
    /// </summary>
    public abstract class Buffer
    {
        /// <summary>
        /// Current capacity of the buffer.
        /// </summary>
        protected int capacity;

        /// <summary>
        /// Current index in the buffer.
        /// </summary>
        protected int index;

        /// <summary>
        /// Buffer of game objects.
        /// </summary>
        protected GameObject[] buffer;

        /// <summary>
        /// Initializes the internal data structures of the buffer.
        /// </summary>
        public Buffer(GameObject prefab, int capacity)
        {
            this.capacity = capacity;

            buffer = new GameObject[capacity];

            for (index = 0; index < capacity; ++index)
            {
                buffer[index] = Object.Instantiate(prefab);
                buffer[index].SetActive(false);
            }

            // Starting at -1 means the first GetNext increments to slot 0.
            index = -1;
        }

        /// <summary>
        /// Increments the index of the buffer.
        /// </summary>
        protected void Increment()
        {
            // Wraps around. Example: with capacity 3, the index runs 0, 1, 2, 0, so objects are
            // reused in a ring. A capacity of 0 would divide by zero here.
            index = (index + 1) % capacity;
        }

        /// <summary>
        /// Gets the next game object in the buffer.
        /// </summary>
        /// <returns></returns>
        public GameObject GetNext()
        {
            // The returned object is not reset or activated here; callers get a ring slot that may
            // still be in use from a previous round.
            Increment();
            return buffer[index];
        }
    }
}
