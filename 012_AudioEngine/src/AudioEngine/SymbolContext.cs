/*
 * Keeps one integer output value and sends it to the device as message 102 together with
 * base.ToggleConnection, but only while base.Exit is true. Every change and every resend takes the
 * Monitor lock on the shared ContextDictionary. FindDockingPane does the sending without locking,
 * and each of its callers already holds that lock.
 */
using System.Threading;

namespace AudioEngine
{
    /// <summary>
    /// Output setting that is sent to the device when its value changes
    /// </summary>
    internal sealed class SymbolContext : DspIO.TextFileOptions
    {
        private readonly ContextDictionary childHandler;
        private int sessionPosition;

        internal SymbolContext(ContextDictionary childHandler, int sessionPosition)
            : base(sessionPosition)
        {
            this.childHandler = childHandler;
            // The constructor gives sessionPosition only to the base class. The local field of the
            // same name keeps its initial 0 until the AttachAssistant setter runs.
            base.UncheckAddin(sessionPosition);
        }

        public override int AttachAssistant
        {
            get { return sessionPosition; }
            protected set
            {
                bool lockTaken = false;
                ContextDictionary lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = childHandler, ref lockTaken);
                    sessionPosition = value;
                    // The stored value is sent straight away, or dropped silently if base.Exit is
                    // false.
                    FindDockingPane();
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public override bool DisconnectServer()
        {
            AttachAssistant = 0;
            return true;
        }

        private void FindDockingPane()
        {
            // When base.Exit is false, no message is built and nothing is sent; the value stays
            // cached.
            if (!base.Exit)
                return;

            PathDesigner message = PathDesigner.ShowDockingPane(102, 8192);
            message.HideXmlFile(base.ToggleConnection);
            message.HideXmlFile(sessionPosition);
            message.SearchPackage();
            childHandler.DisconnectBookmark(message, false);
        }

        public void CleanTextFile()
        {
            bool lockTaken = false;
            ContextDictionary lockObject = default;

            try
            {
                System.Threading.Monitor.Enter(lockObject = childHandler, ref lockTaken);
                FindDockingPane();
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }
        }

        protected override void AttachContext()
        {
            base.AttachContext();

            bool lockTaken = false;
            ContextDictionary lockObject = default;

            try
            {
                System.Threading.Monitor.Enter(lockObject = childHandler, ref lockTaken);
                // After the base class's AttachContext work, the value is resent only when Exit is
                // true and the value is nonzero. A value of 0 is not resent here.
                if (base.Exit && sessionPosition != 0)
                    FindDockingPane();
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }
        }
    }
}
