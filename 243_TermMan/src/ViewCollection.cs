/*
 * Thread-safe object pool: SelectPartition pops a stored item, or makes a new one when the stack
 * is empty, and CheckPartition pushes an item back for reuse.
 */
using System.Collections.Generic;

namespace PRIRORA.TermMan
{
	public class ViewCollection<T> where T : new()
	{
		private readonly Stack<T> items = new Stack<T>();
		private readonly object syncRoot = new object();

		public ViewCollection()
		{
		}

		public T SelectPartition()
		{
			lock (syncRoot) {
				if (items.Count == 0)
					return new T();
				return items.Pop();
			}
		}

		public void CheckPartition(T currentFilter)
		{
			lock (syncRoot) {
				items.Push(currentFilter);
			}
		}
	}
}
