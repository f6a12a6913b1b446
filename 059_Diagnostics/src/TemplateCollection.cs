/*
 * Represents a monitor that captures the current thread's stack trace each time it is shown an
 * operation view its selector accepts. The tracker calls EnableToolbar as operations are added and
 * CloneLine as they end; the base CloneLine does nothing, leaving that hook to subclasses. Traces
 * build up in a list locked on itself until BuildAddin clears them.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using System.Linq;
using System;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Results in the creation of a StackTrace for operations matching a given selector.
    /// </summary>
    internal class TemplateCollection
    {
        private readonly StoreLoader _selector;
        /// <summary>
        /// Every member that touches this list locks the list itself.
        /// </summary>
        private readonly List<System.Diagnostics.StackTrace> _callStackTraces;

        public TemplateCollection(StoreLoader selector)
        {
            _selector = selector;
            _callStackTraces = new List<System.Diagnostics.StackTrace>();
        }

        private StoreLoader Selector
        {
            get { return _selector; }
        }

        public IEnumerable<System.Diagnostics.StackTrace> BuildSymbol
        {
            get
            {
                lock (_callStackTraces)
                {
                    // Returns a copy, so callers can enumerate it while new traces are being
                    // added.
                    return _callStackTraces.ToArray();
                }
            }
        }

        public virtual void EnableToolbar(ProjectCollection view)
        {
            if (Selector.Invoke(view))
            {
                // The trace is taken inside this call, so it shows the call path that reached
                // EnableToolbar, such as the one through the tracker's ReduceBuilder.
                RecordStackTrace();
            }
        }

        public virtual void CloneLine(ProjectCollection view)
        {
        }

        private void RecordStackTrace()
        {
            lock (_callStackTraces)
            {
                _callStackTraces.Add(new System.Diagnostics.StackTrace());
            }
        }

        public Int32 ReduceBuilder
        {
            get
            {
                lock (_callStackTraces)
                {
                    return _callStackTraces.Count;
                }
            }
        }

        public void BuildAddin()
        {
            lock (_callStackTraces)
            {
                _callStackTraces.Clear();
            }
        }

        public override String ToString()
        {
            return String.Format("Operations monitor [hitcount: {0}]", ReduceBuilder);
        }
    }
}
