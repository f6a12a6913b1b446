/*
 * Reuses instances of a resettable type. Acquire pops a pooled item, or supplies one when the
 * stack is empty, and Release resets an item before pushing it back. Both methods use the same
 * lock.
 */
namespace PRIRORA.UtilsLib {

    using System.Collections.Generic;

    public class ObjectPool<T> where T : IResettable, new() {

        #region Fields

        private readonly Stack<T> items = new Stack<T>();

        private readonly object syncRoot = new object();

        #endregion

        #region Methods

        public T Acquire() {
            lock (syncRoot) {
                if (items.Count == 0) {
                    return default(T) != null? default(T) : new T();
                }

                return items.Pop();
            }
        }

        public void Release(T item) {
            // Reset runs before the item goes back on the stack, so no other caller can acquire it
            // while it is only partly reset.
            item.Reset();
            lock (syncRoot) {
                this.items.Push(item);
            }
        }

        #endregion
    }
}
