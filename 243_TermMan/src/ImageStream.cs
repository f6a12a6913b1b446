/*
 * An object pool built on a stack and guarded by a lock. SortClient pops a stored instance, or
 * constructs a new one when the stack is empty.
 */
using System.Collections.Generic;

namespace PRIRORA.TermMan {
	public class ImageStream<T> where T: new() {
		private readonly Stack<T> pool = new Stack<T>();
		private readonly object sync = new object();
		public T SortClient() {
			lock(this.sync)
				return this.pool.Count == 0 ? new T() : this.pool.Pop();
		}

		public void QuoteControl(T item) {
			lock(this.sync)
				this.pool.Push(item);
		}
	}

}
