/*
 * A lock-guarded stack of reusable instances, handed back out last-returned-first.
 */
using System.Collections.Generic;

namespace PRIRORA.TermMan
{
    public class ObjectPool<T> where T : new()
    {
        private readonly Stack<T> items = new Stack<T>();

        private readonly object syncRoot = new object();

        public T Get()
        {
            lock (syncRoot)
            {

                if (items.Count == 0)
                {
                    // For a class type default(T) is null, so an empty pool makes a new T.
                    return default(T) ??
                           new T();
                }

                return items.Pop();
            }
        }

        public void Return (T item)
        {
            lock (syncRoot)
            {
                items.Push (item);
            }
        }
    }
}
