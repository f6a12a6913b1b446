/*
 * Hands out reusable instances of T, building a new one with the parameterless constructor when
 * none are stored; returned instances sit on a stack guarded by one lock, so threads can get and
 * return concurrently.
 */
using System.Collections.Generic;

namespace PRIRORA.TermMan
{
    /// <summary>
    /// Simple object pool to facilitate reusing a pool of objects.
    /// http://stackoverflow.com/questions/1477929/what-are-good-strategies-for-writing-a-pull-based-processor-that-can-be-implemen
    /// </summary>
    public class ObjectPool<T> where T : new()
    {
        #region member vars
        private readonly Stack<T> items = new Stack<T>();
        private readonly object syncRoot = new object();
        #endregion // member vars

        public T Get()
        {
            lock (syncRoot)
            {
                if (items.Count == 0)
                {
                    return new T();
                }
                // The last instance returned is handed out first, in whatever state it was
                // returned.
                return items.Pop();
            }
        }
        public void Return(T item)
        {
            lock (syncRoot)
            {
                this.items.Push(item);
            }
        }
    }
}
