/*
 * Keeps reusable T objects on a lock-guarded stack. PublishAssembly pops one, or makes a new T
 * when the stack is empty, and NavigateWindow pushes one back, so the object returned last is the
 * next one handed out.
 */
using System.Collections.Generic;

namespace PRIRORA.TermMan
{
    public class DiskList<T> where T : new()
    {
        private readonly Stack<T> items;

        private readonly object sync;

        public DiskList()
        {
            items = new Stack<T>();

            sync = new object();
        }

        public T PublishAssembly()
        {
            T c;
            lock (sync) 
            { 
                if (items.Count == 0)
                { c = new T(); }
                else
                { c = items.Pop(); }
            }
            return c;
        }

        public void NavigateWindow(T item)
        {
            lock (sync) { this.items.Push(item); }
        }
    }
}
