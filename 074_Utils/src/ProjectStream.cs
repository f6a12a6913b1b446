/*
 * Thread-safe pool. JoinEmulator pops a pooled instance of a DialogOptions-derived type or creates
 * a new one, and RegisterPath calls Reset on an instance before pushing it back.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class ProjectStream<T>
        where T : DialogOptions, new()
    {
        private readonly Stack<T> pool = new Stack<T>();

        private readonly object syncRoot = new object();

        public ProjectStream()
        {
        }

        public T JoinEmulator()
        {
            lock (this.syncRoot)
            {
                if (this.pool.Count == 0) { return new T(); }
                return this.pool.Pop();
            }
        }

        public void RegisterPath(T element)
        {
            // Reset runs outside the lock. Callers must not return an instance twice or keep using
            // one after returning it. The pool never shrinks.
            element.Reset();

            lock (this.syncRoot)
                this.pool.Push(element);
        }
    }
}
