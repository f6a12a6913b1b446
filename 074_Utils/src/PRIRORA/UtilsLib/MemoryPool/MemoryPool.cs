using System.Collections.Generic;

namespace PRIRORA.UtilsLib.MemoryPool
{
    /// <summary>
    /// A thread-safe store of reusable objects: <see cref="Get"/> hands out a freed object when there
    /// is one, else a new one; <see cref="Free"/> resets an object and keeps it for reuse.
    /// </summary>
    public class MemoryPool<T> where T : class, IMemoryPoolable, new()
    {
        /// <summary>How many objects a pool creates up front when asked to.</summary>
        private const int InitialCount = 16;

        private readonly Stack<T> free = new Stack<T>();

        /// <param name="autocreate">True to create <see cref="InitialCount"/> objects up front.</param>
        public MemoryPool(bool autocreate = false)
        {
            if (autocreate)
            {
                for (int i = 0; i < InitialCount; i++)
                {
                    free.Push(new T());
                }
            }
        }

        public T Get()
        {
            lock (free)
            {
                if (free.Count > 0)
                {
                    return free.Pop();
                }
            }
            return new T();
        }

        public void Free(T item)
        {
            item.Reset();
            lock (free)
            {
                free.Push(item);
            }
        }
    }
}
