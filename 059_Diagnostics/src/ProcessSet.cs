/*
 * Collects a stack trace each time a started operation passes its filter delegate, keeping the
 * traces in a list that is locked on itself. HitCount and StackTraces read the count and a copy of
 * the list, and Reset empties it. OnOperationCompleted does nothing here and, like
 * OnOperationStarted, can be overridden.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    ///  Monitors current dispatcher operation
    /// </summary>
    internal class ProcessSet
    {
        private readonly PageQueue        filter;
        private readonly List<StackTrace> stackTraces = new List<StackTrace>();

        /// <summary>Initializes a new instance of the <see cref="ProcessSet"/> class.</summary>
        /// <param name="filter">Decides for which operations a stack trace is captured.</param>
        public ProcessSet( PageQueue filter )
        {
            this.filter = filter;
        }

        private PageQueue Filter => filter;

        public IEnumerable<StackTrace> StackTraces
        {
            get
            {
                lock (stackTraces)
                    return stackTraces.ToArray();
            }
        }

        public virtual void OnOperationStarted( TreeNodeToken operation )
        {
            // The trace is taken on the thread that calls OnOperationStarted, so its frames are
            // those of the calling code at that moment.
            if (Filter( operation ))
                CaptureStackTrace();
        }

        public virtual void OnOperationCompleted( TreeNodeToken operation )
        {
        }


        private void CaptureStackTrace()
        {
            lock (stackTraces)
                stackTraces.Add( new StackTrace() );
        }

        /// <summary>
        /// Counts captured traces, not operations seen; operations rejected by the filter add
        /// nothing.
        /// </summary>
        public int HitCount
        {
            get
            {
                lock (stackTraces)
                    return stackTraces.Count;
            }
        }

        public void Reset()
        {
            lock (stackTraces)
                stackTraces.Clear();
        }

        public override string ToString()
        {
            return string.Format( "Operations monitor [hitcount: {0}]", HitCount );
        }
    }
}
