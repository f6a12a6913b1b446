/*
 * Records a stack trace each time a posted operation satisfies the matcher delegate. The owner
 * calls RecordPosted for each posted operation and RecordCompleted for each finished one. The base
 * class ignores completions, and derived types may override that. The recorded traces, their count
 * and Clear all go through a lock on the trace list.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Records called operations against their locations.
    /// </summary>
    /// <remarks>Not thread-safe.</remarks>
    internal class MenuItemLayout
    {
        #region Private Fields

        private readonly IconDesigner _matcher;
        private readonly List<StackTrace> _monitoredCalls = new List<StackTrace>();

        #endregion // Private Fields

        #region Constructors

        public MenuItemLayout(
            IconDesigner matcher)
        {
            _matcher = matcher;
        }

        #endregion // Constructors

        #region Public Properties

        private IconDesigner Matcher => _matcher;

        public IEnumerable<StackTrace> MonitoredCalls
        {
            // Returns a copy, so callers can enumerate it while new calls are recorded.
            get { lock (_monitoredCalls) return _monitoredCalls.ToArray(); }
        }

        #endregion // Public Properties

        #region Public Methods

        public virtual void RecordPosted(
            ConnectionSet op)
        {
            if (Matcher(op))
            {
                RecordCall();
            }
        }

        /// <summary>
        /// Does nothing in the base class; a derived type overrides it to react to completed or
        /// cancelled operations.
        /// </summary>
        public virtual void RecordCompleted(
            ConnectionSet op)
        {
        }

        #endregion // Public Methods

        #region Private Methods

        private void RecordCall()
        {
            lock (_monitoredCalls)
            {
                // new StackTrace() captures the current thread's stack from this frame, so each
                // trace includes RecordCall, RecordPosted and the chain of callers that reported
                // the post.
                _monitoredCalls.Add(new StackTrace());
            }
        }

        #endregion // Private Methods

        #region Public Methods

        public int CallCount
        {
            get { lock (_monitoredCalls) return _monitoredCalls.Count; }
        }

        public void Clear()
        {
            lock (_monitoredCalls)
            {
                _monitoredCalls.Clear();
            }
        }

        #endregion // Public Methods

        #region Object Overrides

        public override string ToString()
            => $"Operations monitor [hitcount: {CallCount}]";

        #endregion // Object Overrides
    } // MenuItemLayout
} // Diagnostics
