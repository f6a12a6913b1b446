namespace PRIRORA.TermMan
{
    using System.Collections.Generic;

    /// <summary>
    /// Reuses instances across threads. An instance is only created when the stack is empty, which
    /// is why T needs a parameterless constructor.
    /// </summary>
    public class PaneResolver<T> where T : new()
    {
        #region Fields (2)
        private readonly Stack<T> items = new Stack<T>();
        private readonly object syncRoot = new object();
        #endregion Fields

        #region Methods (2)
        public T PublishProject()
        {
            lock (syncRoot) {
                // The lock covers the count check and the pop together, so two threads never pop
                // the same item.
                return items.Count > 0 ? items.Pop() : new T();
            }
        }

        public void ListView(T instance)
        {
            lock (syncRoot) {
                items.Push(instance);
            }
        }
        #endregion Methods
    }
}
