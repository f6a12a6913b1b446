/*
 * Records a stack trace each time a posted dispatcher operation passes this monitor's filter, and
 * counts those hits. All access to the trace list is locked, so threads that post operations and
 * threads that read results can share it, and readers get array snapshots. CopyAddin is called for
 * each posted operation and BatchBuildActivator for each finished one. The base
 * BatchBuildActivator does nothing and is virtual so subclasses can react.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
    internal class CommandList
    {
        private readonly List<StackTrace> stackTraces = new List<StackTrace>();
        private readonly DatabaseContext filter;

        public CommandList(DatabaseContext filter)
        {
            this.filter = filter;
        }

        private DatabaseContext Filter
        {
            get
            {
                return filter;
            }
        }

        public IEnumerable<StackTrace> CheckFile
        {
            get
            {
                // Copied under the lock, so callers can enumerate it while new hits are still
                // being added.
                IEnumerable<StackTrace> result;
                lock (stackTraces)
                    result = stackTraces.ToArray();
                return result;
            }
        }

        public virtual void CopyAddin(EditorSettings operation)
        {
            // Only a true result from the filter records a hit; other operations are ignored.
            if (!Filter.Invoke(operation))
                return;
            RecordHit();
        }

        public virtual void BatchBuildActivator(EditorSettings operation)
        {
        }

        private void RecordHit()
        {
            // The new StackTrace captures the stack of the thread making this call.
            lock (stackTraces)
                stackTraces.Add(new StackTrace());
        }

        public int IncreaseLine
        {
            get
            {
                int count;
                lock (stackTraces)
                    count = stackTraces.Count;
                return count;
            }
        }

        public void ViewTextFile()
        {
            // Drops all recorded hits, so the hit count returns to zero.
            lock (stackTraces)
                stackTraces.Clear();
        }

        public override string ToString()
        {
            return string.Format("Operations monitor [hitcount: {0}]", IncreaseLine);
        }
    }
}
