/*
 * Keeps a lock-guarded stack of reusable T objects: ResolveCommand pops one, or makes a new T when
 * the stack is empty, and AddDrive resets an item and pushes it back for the next caller.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class DriveInvoker<T> where T : ConnectionDesigner, new()
    {
        private readonly bool option;
        private readonly Stack<T> pool = new Stack<T>();
        private readonly object sync = new object();

        public DriveInvoker(bool value = true)
        {
            option = value;
        }
        public T ResolveCommand()
        {
            lock (sync)
            { if (pool.Count == 0)
                 return new T();
            return pool.Pop(); }

        }

        public void AddDrive(T item)
        {
            // Reset runs outside the lock, and nothing checks whether the item is already in the
            // pool.
            item.Reset();
            lock (sync)
            {
                pool.Push(item);
            }
        }
    }
}
