/*
 * Pairs a callback with an arbitrary context object; disposing drops both references so this
 * holder no longer keeps either reachable.
 */
using System;

namespace PRIRORA.DanteDotNet
{
    internal sealed class DeferredAction : IDisposable
    {
        private Action action;
        private object context;

        public DeferredAction(Action action, object context)
        {
            Action = action;
            Context = context;
        }

        public Action Action
        {
            get => action;
            private set => action = value;
        }

        public object Context
        {
            get => context;
            private set => context = value;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Both properties are cleared only on the disposing path; a repeated Dispose call just
        /// assigns null again, and Action returns null afterwards.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                Action = null;
                Context = null;
            }
        }
    } 
}
