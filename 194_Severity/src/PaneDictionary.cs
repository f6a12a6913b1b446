namespace PRIRORA.Severity
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.Severity;
    using Utils;

    /// <summary>
    /// This is our implementation of tracesource, which passes trace messages on
    /// as per the listener registered for each index.
    /// </summary>
    public class PaneDictionary : SeverityTraceSource
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The category for this trace source.</param>
        /// <param name="traceListener">The listener for index 0; a stub listener if none is given</param>
        public PaneDictionary(string name, TextFileSerializer traceListener = null)
            : base(name)
        {
            // Index 0 always holds a listener after construction, so every call that checks index
            // 0 depends on that listener's ExtractNetwork result.
            this.FreeClient(0, traceListener ?? new StubInvoker());
        }

        /// <summary>
        /// Constructor to allow specification of custom source level
        /// </summary>
        public PaneDictionary(string name, SourceLevels sourceLevels, TextFileSerializer traceListener = null)
            : base(name, sourceLevels)
        {
            // Same rule as the other constructor: index 0 is always filled, with a stub when no
            // listener is given.
            this.FreeClient(0, traceListener ?? new StubInvoker());
        }

        /// <summary>
        /// Dictionary of listeners by index
        /// </summary>
        private readonly Dictionary<int, TextFileSerializer> listeners = new Dictionary<int, TextFileSerializer>();

        /// <summary>
        /// Sets the listener at the given index
        /// </summary>
        public void FreeClient(int index, TextFileSerializer listener)
        {
            // The indexer replaces any listener already at this index without closing it.
            this.listeners[index] = listener;
        }

        /// <summary>
        /// This will close the listener at the given index.
        /// </summary>
        public void CloseAction(int index)
        {
            TextFileSerializer listener;
            // An unknown index does nothing. A closed listener stays in the dictionary and is
            // still consulted when deciding whether to trace.
            if (this.listeners.TryGetValue(index, out listener)) listener.DisposeTemplate();
        }

        /// <summary>
        /// Sends a trace event message
        /// </summary>
        [Conditional("TRACE")]
        public void Publish(TraceEventType eventType, int id)
        {
            // Because of Conditional("TRACE"), calls to these methods are dropped from callers
            // compiled without the TRACE symbol, including argument evaluation.
            if (this.AddDisk(id)) this.TraceEvent(eventType, id);
        }

        /// <summary>
        /// Sends a trace event message
        /// </summary>
        [Conditional("TRACE")]
        public void Publish(TraceEventType eventType, int id, string message)
        {
            if (this.AddDisk(id)) this.TraceEvent(eventType, id, message);
        }

        /// <summary>
        /// Sends a trace event message
        /// </summary>
        [Conditional("TRACE")]
        public void Publish(TraceEventType eventType, int id, string message, params object[] args)
        {
            if (this.AddDisk(id)) this.TraceEvent(eventType, id, message, args);
        }

        /// <summary>
        /// Sends a trace data message
        /// </summary>
        [Conditional("TRACE")]
        public void ExtractNetwork(TraceEventType eventType, int id, object data)
        {
            if (this.AddDisk(id)) this.TraceData(eventType, id, data);
        }

        /// <summary>
        /// Sends a trace data message
        /// </summary>
        [Conditional("TRACE")]
        public void ExtractNetwork(TraceEventType eventType, int id, params object[] data)
        {
            if (this.AddDisk(id)) this.TraceData(eventType, id, data);
        }

        /// <summary>
        /// Sends a trace information message
        /// </summary>
        [Conditional("TRACE")]
        public void DisposeTemplate(string message)
        {
            // Information messages carry no id, so they are always gated by the listener at index
            // 0.
            if (this.AddDisk(0)) this.TraceInformation(message);
        }

        /// <summary>
        /// Sends a trace informational message
        /// </summary>
        [Conditional("TRACE")]
        public void DisposeTemplate(string format, params object[] args)
        {
            if (this.AddDisk(0)) this.TraceInformation(format, args);
        }

        /// <summary>
        /// Sends a trace transfer message
        /// </summary>
        [Conditional("TRACE")]
        public void RegisterToolbox(int id, string message, System.Guid relatedActivityId)
        {
            if (this.AddDisk(id)) this.TraceTransfer(id, message, relatedActivityId);
        }

        /// <summary>
        /// Checks whether a message for the given index is to be traced
        /// </summary>
        private bool AddDisk(int index)
        {
            // A message is traced when no listener is registered for the index, or when that
            // listener's ExtractNetwork returns false.
            return !this.listeners.TryGetValue(index, out var li) || !li.ExtractNetwork();
        }
    }
}
