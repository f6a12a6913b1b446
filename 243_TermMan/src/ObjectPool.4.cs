/*
 * Keeps spare instances of T on a stack behind one lock. Take pops the most recently returned
 * item, or builds a new one with the parameterless constructor when the stack is empty, and Return
 * pushes an item back. The stack has no size limit, and an item returned twice is stored twice.
 */
using System.Collections.Generic;

namespace PRIRORA.TermMan
{
    public class ObjectPool<T> where T: new()
    {
        private readonly Stack<T> items = new Stack<T>();
        private readonly object sync = new object();

        // Methods
        public ObjectPool()
        {
        }

        public T Take()
        {
            object obj1 = this.sync;
            bool flag1 = false;
            try
            {
                System.Threading.Monitor.Enter(obj1, ref flag1);
                if (this.items.Count == 0)
                {
                    return new T();
                }
                return this.items.Pop();
            }
            finally
            {
                if (flag1)
                {
                    System.Threading.Monitor.Exit(obj1);
                }
            }
        }

        public void Return(T item)
        {
            bool flag1 = false;
            try
            {
                System.Threading.Monitor.Enter(this.sync, ref flag1);
                this.items.Push(item);
            }
            finally
            {
                if (flag1)
                {
                    System.Threading.Monitor.Exit(this.sync);
                }
            }
        }
    }
}
