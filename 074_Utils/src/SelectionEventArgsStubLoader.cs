/*
 * Abstract base for rotation operations that keeps the current file path, which only derived
 * classes can set, and an optional TraceSource. Derived classes trace through
 * ClearTextFileAndTestStream and chain their Dispose to this one.
 */
namespace PRIRORA.UtilsLib
{
    using System.Diagnostics;

    using PRIRORA.UtilsLib;

    public abstract class SelectionEventArgsStubLoader : OutlineContextStubLoader
    {
        private string filePath;

        private TraceSource traceSource;

        protected SelectionEventArgsStubLoader()
        {
        }

        public string FilePath
        {
            get
            {
                return this.filePath;
            }

            protected set
            {
                this.filePath = value;
            }
        }

        public TraceSource TraceSource
        {
            get
            {
                return this.traceSource;
            }

            set
            {
                this.traceSource = value;
            }
        }

        protected void ClearTextFileAndTestStream(TraceEventType type, string format, params object[] args)
        {
            // Copied to a local so the null check and the call use the same reference even if
            // TraceSource is reassigned meanwhile. With no source set, the message is dropped.
            var traceSource = this.TraceSource;
            if (traceSource != null)
            {
                traceSource.TraceEvent(type, 0, format, args);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.TraceSource = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
