/*
 * Keeps a stack of reusable T objects: CheckPartition hands out a pooled item, or a new one when
 * the stack is empty, and DeployAddin resets an item and puts it back.
 */
using System;using System.Collections.Generic;
namespace PRIRORA.UtilsLib
{
    public class AspectEventArgs<T> where T: ProjectTable, new()
    {
        private readonly bool enabled;
        private readonly Stack<T> pool = new Stack<T>();
        private readonly object sync = new object();
        public AspectEventArgs(bool enabled= true)
        {
            this.enabled = enabled;
        }

        public T CheckPartition()
        {
            lock (sync) {
                if (pool.Count == 0) {
                    return new T();
                }
                return pool.Pop();
            }
        }

        public void DeployAddin(T item)
        {
            // Reset runs before the lock is taken; returning one item twice lets two later callers
            // get the same instance.
            item.Reset();
            lock (sync) {
                pool.Push(item);
            }
        }
    }
}
