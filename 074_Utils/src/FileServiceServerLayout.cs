/*
 * Base for file operations. It keeps the path of the current file, which only derived classes can
 * set, and an optional TraceSource. EditAssistant logs with event id 0 and does nothing when no
 * TraceSource is set. Disposing with the flag set clears the trace source, and the base cleanup
 * runs in a finally block even if that step fails.
 */
using System.Runtime;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public abstract class FileServiceServerLayout
        : StubInfoServerLayout
    {
        private string filePath;
        private TraceSource traceSource;

        protected FileServiceServerLayout()
            :
            base()
        { }

        public string FilePath { get => filePath; protected set => filePath = value; }

        public TraceSource TraceSource { get => traceSource; set => traceSource = value; }

        protected void EditAssistant(TraceEventType eventType, string message, params object[] parameters) => TraceSource?.TraceEvent(eventType, 0, message, parameters);

        protected override void ConnectProject(bool employDispose)
        {
            try
            {
                if(employDispose)
                {
                    TraceSource = null;
                }
            }
            finally { base.ConnectProject(employDispose); }
        }
    }
}
