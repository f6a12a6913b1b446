/*
 * Records a stack trace each time a dispatcher operation starts and a filter accepts it, giving a
 * hit count and the call stacks behind those hits. The operations tracker calls PublishGroup at
 * operation start and AddSelection at operation end for every profiler in its set, and calls
 * ShowAssembly when profiling is reset. All access to the trace list is under a lock on the list
 * itself, and readers get copies.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace PRIRORA.Diagnostics
{
    internal class PathTokenGroupAttribute
    {
        #region Fields
        /// <summary>
        /// Used as a predicate: it is invoked with the operation profiler, and a true result
        /// triggers a recording.
        /// </summary>
        private readonly GroupContextGroupAttribute filter;
        private readonly List<StackTrace> stackTraces = new List<StackTrace>();
        #endregion

        #region Properties
        /// <summary>
        /// The object used to determine what profiling should be performed.
        /// </summary>
        private GroupContextGroupAttribute Filter
        {
            get { return this.filter; }
        }
        /// <summary>
        /// Gets a snapshot of the recorded stack traces.
        /// </summary>
        public IEnumerable<StackTrace> AllocateXmlFile
        {
            get
            {
                lock (this.stackTraces)
                {
                    return this.stackTraces.ToArray();
                }
            }
        }
        #endregion

        public PathTokenGroupAttribute([NotNull] GroupContextGroupAttribute filter)
        {
            this.filter = filter;
        }

        /// <summary>
        /// Virtual so subclasses can change what happens at operation start; the base version
        /// records only on a filter match.
        /// </summary>
        public virtual void PublishGroup(OptionsSetGroupAttribute operationProfiler)
        {
            // ReSharper disable PossibleNullReferenceException
            if (this.Filter(operationProfiler))
            {
                this.RecordStackTrace();    
            }
            // ReSharper restore PossibleNullReferenceException
        }

        /// <summary>
        /// Does nothing in the base class; it exists so subclasses can act at operation end.
        /// </summary>
        public virtual void AddSelection(OptionsSetGroupAttribute operationProfiler)
        {
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This is an instance-based operation.")]
        private void RecordStackTrace()
        {
            lock (this.stackTraces)
            {
                // A new StackTrace captures the current thread's stack at this point, so each
                // entry shows the call path through PublishGroup into the start of the operation.
                this.stackTraces.Add(new StackTrace());
            }
        }

        /// <summary>
        /// Gets the number of recorded hits.
        /// </summary>
        public int ResolvePartition
        {
            get
            {
                lock (this.stackTraces)
                {
                    return this.stackTraces.Count;
                }
            }
        }

        /// <summary>
        /// Clears the recorded hit data.
        /// </summary>
        public void ShowAssembly()
        {
            lock (this.stackTraces)
            {
                this.stackTraces.Clear();
            }
        }
        public override string ToString()
        {
            return string.Format("Operations monitor [hitcount: {0}]", this.ResolvePartition);
        }
    }
}
