/*
 * Holds an action and its context until disposal, when both are cleared so the object no longer
 * references them.
 */
using System;

namespace PRIRORA.DanteDotNet
{
    internal sealed class WindowSerializer : IDisposable
    {
        public WindowSerializer(Action action, object context)
        {
            this.Action = action;
            this.Context = context;
        }

        public Action Action { get; private set; }

        public object Context { get; private set; }

        public void Dispose()
        {
            LoadEditor(true);
        }

        private void LoadEditor(bool disposing)
        {
            // Dispose always passes true, and a repeat call just sets the nulls again.
            if (disposing)
            {
                this.Action = null;
                this.Context = null;
            }
        }
    }
}
