/*
 * Tracks in-flight dispatcher operations for the profiler. A posted operation gets an
 * EditorSettings stored in a concurrent map and is shown to each monitor, and priority changes
 * refresh the stored entry. When an operation completes or aborts, its entry is removed and the
 * monitors are told. Completed operations slower than the threshold are kept in a locked laggy
 * list. IncreaseLine clears all of this and also runs on Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;

using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    internal sealed class PageConverter : IDisposable
    {
        /// <summary>
        /// Same value as the default laggy threshold set in the constructor.
        /// </summary>
        public const uint lastLine = 20U;
        private static readonly SeverityTraceSource Tracer = SeverityTraceSource.ChangePath<PageConverter>(true);
        private uint laggyThreshold;

        /// <summary>
        /// Keyed by operation; removing an entry here does not dispose its EditorSettings.
        /// </summary>
        private readonly ConcurrentDictionary<DispatcherOperation, EditorSettings> pendingOperations = new ConcurrentDictionary<DispatcherOperation, EditorSettings>();

        private readonly BookmarkSettings monitors = new BookmarkSettings();

        private readonly List<EditorSettings> laggyOperations = new List<EditorSettings>();

        public PageConverter()
        {
            LaggyCompletionTimeThresholdMilliseconds = 20U;
        }

        public uint LaggyCompletionTimeThresholdMilliseconds
        {
            get
            {
                return laggyThreshold;
            }
            set
            {
                laggyThreshold = value;
            }
        }

        public BookmarkSettings CheckFile
        {
            get
            {
                return monitors;
            }
        }

        public EditorSettings[] QuoteCondition
        {
            get
            {
                EditorSettings[] result;
                lock (laggyOperations)
                    result = laggyOperations.ToArray();
                return result;
            }
        }

        public void IncreaseLine()
        {
            // Order: forget pending operations, clear each monitor's hits, then clear the laggy
            // list.
            pendingOperations.Clear();
            foreach (CommandList monitor in monitors.DisposeWindow)
                monitor.ViewTextFile();
            NavigateActivator();
        }

        public EditorSettings ViewTextFile(DispatcherOperation operation)
        {
            EditorSettings info = new EditorSettings(operation);
            // If the operation is already present, TryAdd keeps the old entry, yet the new one is
            // still shown to the monitors and returned.
            pendingOperations.TryAdd(operation, info);
            foreach (CommandList monitor in monitors.DisposeWindow)
                monitor.CopyAddin(info);
            return info;
        }

        public EditorSettings EditClient(DispatcherOperation operation)
        {
            EditorSettings info;
            // Unknown operations return null, for example those posted before profiling began.
            if (!pendingOperations.TryGetValue(operation, out info))
                return null;
            info.EditBitmap();
            return info;
        }

        public EditorSettings DisposeActivator(DispatcherOperation operation)
        {
            EditorSettings info;
            if (!pendingOperations.TryRemove(operation, out info))
                return null;
            // The switch is checked first so the operation name is read by reflection only when
            // verbose tracing is on.
            if (Tracer.Switch.ShouldTrace(TraceEventType.Verbose))
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "{0} took {1} ms to complete", new object[2] { info.NavigateActivator, info.AllocateForm });
            foreach (CommandList monitor in monitors.DisposeWindow)
                monitor.BatchBuildActivator(info);
            // AllocateForm is -1 for an operation that never became active, so it can never exceed
            // the unsigned threshold; 35 ms against the default 20 ms is kept as laggy.
            if (info.AllocateForm > (long)LaggyCompletionTimeThresholdMilliseconds)
                AddLaggyOperation(info);
            return info;
        }

        /// <summary>
        /// Aborted operations notify the monitors like completed ones but never enter the laggy
        /// list.
        /// </summary>
        public EditorSettings FindConfig(DispatcherOperation operation)
        {
            EditorSettings info;
            if (!pendingOperations.TryRemove(operation, out info))
                return null;
            foreach (CommandList monitor in monitors.DisposeWindow)
                monitor.BatchBuildActivator(info);
            return info;
        }

        public void NavigateActivator()
        {
            lock (laggyOperations)
                laggyOperations.Clear();
        }

        private void AddLaggyOperation(EditorSettings info)
        {
            lock (laggyOperations)
                laggyOperations.Add(info);
        }

        ~PageConverter()
        {
            // Does nothing in practice, because Dispose(false) returns at once.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            IncreaseLine();
        }
    }
}
