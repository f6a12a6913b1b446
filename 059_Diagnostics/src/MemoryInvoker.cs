using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Monitor of dispatcher operations; records a call stack for each operation matching its filter.
    /// </summary>
    internal class MemoryInvoker
    {
        private readonly PartitionAttribute _filter;
        /// <summary>
        /// Every access locks the list itself, since hits arrive from dispatcher hooks while
        /// console commands read them.
        /// </summary>
        private readonly List<StackTrace> _hits = new List<StackTrace>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryInvoker"/> class.
        /// </summary>
        public MemoryInvoker(PartitionAttribute filter)
        {
            _filter = filter;
        }

        /// <summary>
        /// Filter for this monitor, only matching operations are recorded as hits.
        /// </summary>
        private PartitionAttribute Filter
        {
            get { return _filter; }
        }

        /// <summary>
        /// Returns a snapshot of current call stacks which hit this monitor.
        /// </summary>
        public IEnumerable<StackTrace> FormatFile
        {
            get
            {
                lock (_hits)
                {
                    return _hits.ToArray();
                }
            }
        }

        /// <summary>
        /// Called when a new operation has been posted to the dispatcher. If this
        /// monitor matches the operation, the state is recorded.
        /// </summary>
        public virtual void ExitContext(FormType operation)
        {
            // Captures the stack of the code posting the operation, because it is recorded inside
            // the posting notification.
            if (Filter.Invoke(operation))
            {
                RecordHit();
            }
        }

        /// <summary>
        /// Called when an operation has been removed from the dispatcher's queue (and will not execute),
        /// or when an operation has finished executing.
        /// </summary>
        public virtual void ClearComponent(FormType operation)
        {
        }

        private void RecordHit()
        {
            lock (_hits)
            {
                // Stack capture is costly, so it happens only on a filter match.
                _hits.Add(new StackTrace());
            }
        }

        /// <summary>
        /// Number of operations that matched the filter, that is, the number of hits.
        /// </summary>
        public int SortForm
        {
            get
            {
                lock (_hits)
                {
                    return _hits.Count;
                }
            }
        }

        public void SelectForm()
        {
            lock (_hits)
            {
                _hits.Clear();
            }
        }

        public override string ToString()
        {
            return string.Format("Operations monitor [hitcount: {0}]", SortForm);
        }
    }
}
