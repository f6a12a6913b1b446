/*
 * Tracks dispatcher operations from posting to completion and keeps a list of those whose
 * CleanTeltanex exceeds a threshold in milliseconds. ReduceBuilder must be called first for an
 * operation: it creates its ProjectCollection, stores it as a candidate and shows it to every
 * monitor. BuildAddin and OrderOutline then update that candidate in place. CopyStore or
 * HideRegistry removes it and passes it to each monitor's CloneLine, and only CopyStore can add it
 * to the laggy records. Calls for an operation that was never added, or was already removed,
 * return null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Profiles operations performed by the dispatcher, capturing operations whose completion
    /// time exceeds LaggyCompletionTimeThresholdMilliseconds.
    /// </summary>
    internal sealed class EditorDictionary : IDisposable
    {
        public const UInt32 DefaultLaggyCompletionTimeThresholdMilliseconds = 20u;

        private UInt32 _laggyCompletionTimeThresholdMilliseconds;
        /// <summary>
        /// Operations still in flight, keyed by their DispatcherOperation. The dictionary is
        /// concurrent, so different threads can add and remove entries without a lock.
        /// </summary>
        private readonly ConcurrentDictionary<DispatcherOperation, ProjectCollection> _operationCandidates =
            new ConcurrentDictionary<DispatcherOperation, ProjectCollection>();
        private readonly DiskSite _monitors = new DiskSite();
        /// <summary>
        /// Laggy records, guarded by locking the list itself; readers get copies through
        /// BuildSymbol.
        /// </summary>
        private readonly List<ProjectCollection> _records = new List<ProjectCollection>();

        public EditorDictionary()
        {
            LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds;
        }

        private static readonly SeverityTraceSource _severityTraceSource =
            new SeverityTraceSource("OperationsTracker");

        /// <summary>
        /// Gets or sets the time in milliseconds, above which an operation's completion time is deemed to be laggy.
        /// </summary>
        public UInt32 LaggyCompletionTimeThresholdMilliseconds
        {
            get
            {
                return _laggyCompletionTimeThresholdMilliseconds;
            }
            set
            {
                _laggyCompletionTimeThresholdMilliseconds = value;
            }
        }

        public DiskSite PublishDialog
        {
            get
            {
                return _monitors;
            }
        }

        public ProjectCollection[] BuildSymbol
        {
            get
            {
                lock (_records)
                {
                    return _records.ToArray();
                }
            }
        }

        /// <summary>
        /// Deletes all candidate operation records and clears the stack traces recorded by all monitors.
        /// </summary>
        public void JoinSelection()
        {
            _operationCandidates.Clear();
            foreach (var monitor in _monitors.UncheckSymbol)
            {
                monitor.BuildAddin();
            }

            // ResolvePackage on its own clears only the records; this method also drops in-flight
            // candidates and every monitor's stack traces.
            ResolvePackage();
        }

        public ProjectCollection ReduceBuilder(DispatcherOperation operation)
        {
            var view = new ProjectCollection(operation);
            // If the operation is already a candidate, TryAdd keeps the stored view. The new view
            // is still returned and shown to the monitors, but later calls will find the stored
            // one, not this one.
            _operationCandidates.TryAdd(operation, view);
            foreach (var monitor in _monitors.UncheckSymbol)
            {
                monitor.EnableToolbar(view);
            }

            return view;
        }

        public ProjectCollection BuildAddin(DispatcherOperation operation)
        {
            // ConcurrentDictionary throws ArgumentNullException for a null key, so the non-null
            // condition is handed to FunctionResolver.EnableToolbar before any lookup.
            FunctionResolver.EnableToolbar(operation != null);
            ProjectCollection view;
            if (!_operationCandidates.TryGetValue(operation, out view))
            {
                return null;
            }

            view.ProcessEditor();
            return view;
        }

        public ProjectCollection OrderOutline(DispatcherOperation operation)
        {
            FunctionResolver.EnableToolbar(operation != null);
            ProjectCollection view;
            if (!_operationCandidates.TryGetValue(operation, out view))
            {
                return null;
            }

            view.QuoteDrive();
            return view;
        }

        public ProjectCollection CopyStore(DispatcherOperation operation)
        {
            FunctionResolver.EnableToolbar(operation != null);
            ProjectCollection view;
            // TryRemove makes completion happen once: a second call for the same operation returns
            // null and records nothing.
            if (!_operationCandidates.TryRemove(operation, out view))
            {
                return null;
            }

            // Checking the switch first avoids boxing the values and formatting the message when
            // verbose tracing is off.
            if (_severityTraceSource.Switch.ShouldTrace(
                TraceEventType.Verbose))
            {
                _severityTraceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "{0} took {1} ms to complete",
                    (Object)view.AllocateXmlFile,
                    (Object)view.CleanTeltanex);
            }

            foreach (var monitor in _monitors.UncheckSymbol)
            {
                monitor.CloneLine(view);
            }

            // The comparison is strictly greater and done in Single. With the default 20 ms
            // threshold, a time of exactly 20 is not recorded but 20.5 is.
            if (view.CleanTeltanex > (Single)LaggyCompletionTimeThresholdMilliseconds)
            {
                AddRecord(view);
            }

            return view;
        }

        /// <summary>
        /// Ends tracking like CopyStore and still informs the monitors, but it never traces the
        /// operation or records it as laggy.
        /// </summary>
        public ProjectCollection HideRegistry(DispatcherOperation operation)
        {
            FunctionResolver.EnableToolbar(operation != null);
            ProjectCollection view;
            if (!_operationCandidates.TryRemove(operation, out view))
            {
                return null;
            }

            foreach (var monitor in _monitors.UncheckSymbol)
            {
                monitor.CloneLine(view);
            }

            return view;
        }

        public void ResolvePackage()
        {
            lock (_records)
            {
                _records.Clear();
            }
        }

        /// <summary>
        /// Adds the operation view to the end of the list of records.
        /// </summary>
        private void AddRecord(ProjectCollection view)
        {
            FunctionResolver.EnableToolbar(view != null);
            lock (_records)
            {
                _records.Add(view);
            }
        }

        ~EditorDictionary()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(Boolean disposing)
        {
            // Only the explicit Dispose path clears state; when called from the finalizer, nothing
            // is done.
            if (disposing)
            {
                JoinSelection();
            }
        }
    }
}
