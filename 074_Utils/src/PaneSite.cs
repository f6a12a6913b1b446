/*
 * Pools T objects on a stack. PublishAssembly pops one, or constructs a new one when the stack is
 * empty, and NavigateWindow calls Reset on an object before pushing it back; each stack access
 * runs under one private lock.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// T must provide a default constructor.
    /// </summary>
    public class PaneSite<T> where T : StoreInvoker, new()
    {
        private readonly Stack<T> _storedFunction = new Stack<T>();
        private readonly object _syncRoot = new object();

        public T PublishAssembly()
        {
            lock (_syncRoot)
            {
                return _storedFunction.Count == 0 ? new T() : _storedFunction.Pop();
            }
        }

        public void NavigateWindow(T value)
        {
            value.Reset();
            lock (_syncRoot)
            {
                _storedFunction.Push(value);
            }
        }
    }
}
