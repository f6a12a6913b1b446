/*
 * Holds an action and a context object, both set only by the constructor. Disposing drops both
 * references, so later reads of Action and Context return null.
 */
using System;

namespace PRIRORA.DanteDotNet
{
    internal sealed class WindowInfo : IDisposable
    {
        private Action _action;
        private object _context;

        public WindowInfo(Action action, object context)
        {
            this.Action = action;
            this.Context = context;
        }

        public Action Action
        {
            get
            {
                return _action;
            }
            private set
            {
                _action = value;
            }
        }

        public object Context
        {
            get
            {
                return _context;
            }
            private set
            {
                _context = value;
            }
        }

        /// <summary>
        /// This can be called more than once, because each call only clears the two fields again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The class has no finalizer, and the only call passes true, so the disposing branch
        /// always runs.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                Action = null;
                Context = null;
            }
        }
    }
}
