using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Records a stack trace each time its test accepts a posted operation, so the hit count equals
    /// the number of traces stored.
    /// </summary>
    internal class OperationsMonitor
    {
        private readonly OperationTest test;

        // Records of StackTraces, guarded by locking on the list
        private readonly List<StackTrace> stackTraces = new List<StackTrace>();

        // Constructs an instance with the test to carry out on operations
        public OperationsMonitor(OperationTest test)
        {
            this.test = test;
        }

        // Gets the test on the operation context
        private OperationTest Test
        {
            get { return test; }
        }

        // Gets the list of StackTraces where this condition has evaluated to true, minding thread-safety
        public IEnumerable<StackTrace> StackTraces
        {
            get
            {
                lock (stackTraces)
                {
                    return stackTraces.ToArray();
                }
            }
        }

        // Evaluates the context
        public virtual void Evaluate(OperationDetails details)
        {
            // Record the StackTrace if the test evaluates true
            if (Test(details))
            {
                RecordStackTrace();
            }
        }

        /// <summary>
        /// Does nothing here; subclasses may override it to react when a tracked operation ends.
        /// </summary>
        public virtual void EndEvaluation(OperationDetails details)
        {
        }

        // Records a StackTrace instance where the monitor test returns true
        private void RecordStackTrace()
        {
            lock (stackTraces)
            {
                // The trace is captured on the thread that calls Evaluate, which is the posting
                // thread when it is called from OperationPosted.
                stackTraces.Add(new StackTrace());
            }
        }

        // Gets details on how many times the monitor test has returned true
        public int HitCount
        {
            get { lock (stackTraces) { return stackTraces.Count; } }
        }

        // Resets the monitor test results (including clearing records of StackTraces)
        public void Reset()
        {
            lock (stackTraces)
            {
                stackTraces.Clear();
            }
        }

        public override string ToString()
        {
            // Formatting HitCount briefly takes the lock on the trace list.
            return string.Format(CultureInfo.CurrentCulture, "Operations monitor [hitcount: {0}]", HitCount);
        }
    }
}
