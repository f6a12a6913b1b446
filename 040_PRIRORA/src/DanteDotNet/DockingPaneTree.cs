/*
 * Holds a work action and any context object until disposed. Dispose clears both references, after
 * which both properties return null, and further calls change nothing.
 */
using System;

namespace PRIRORA.DanteDotNet
{
    internal sealed class DockingPaneTree : IDisposable
    {
        private Action m_workAction;
        private Object m_context;

        public Action Action {
            get { return m_workAction; }
            private set { m_workAction = value; }
        }

        public Object Context {
            get { return m_context; }
            private set { m_context = value; }
        }

        public DockingPaneTree(Action workAction, Object context)
        {
            this.Action = workAction;
            this.Context = context;
        }

        public void Dispose() {
            Dispose(true);
        }

        private void Dispose(Boolean disposing) {
            if (disposing) {
                this.Action = null;
                this.Context = null;
            }
        }
    }
}
