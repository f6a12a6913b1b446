/*
 * Keeps a lock-guarded stack of reusable T instances: Get pops the most recently returned one, or
 * makes a new T when the stack is empty.
 */
using System.Collections.Generic;

namespace PRIRORA.TermMan
{
	public class ObjectPool<T> where T : new()
	{
		readonly Stack<T> items = new Stack<T>();
			
		readonly object syncRoot = new object();

		public T Get()
		{
			T item;
			lock (this.syncRoot)
			{
				item = (this.items.Count == 0) ? new T() : this.items.Pop();
			}

			return item;
		}

		public void Return(T item)
		{
			lock (this.syncRoot)
			{
				this.items.Push(item);
			}
		}
	}
}
