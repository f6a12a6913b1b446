/*
 * Keeps a BuilderSettings timer per DispatcherOperation. TestNetwork creates a timer, stores it
 * and offers it to every monitor in the DialogProvider. UnregisterResource calls UnregisterToolbox
 * on a stored timer. SearchDeployment removes the timer, traces it, notifies the monitors and
 * records it as laggy when it exceeds the threshold. CleanContext removes and notifies without
 * tracing or threshold checks. SelectDomain, which runs on Dispose, clears the timers, every
 * monitor's traces and the laggy list.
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
    internal sealed class PathCollection : IDisposable
    {
        /// <summary>
        /// Default laggy threshold in milliseconds, applied by the constructor.
        /// </summary>
        public const uint currentFilter = 20; // ms

        private uint optionsSet;
        /// <summary>
        /// In-flight timers keyed by operation; ConcurrentDictionary allows adds and removes from
        /// several threads without an outside lock.
        /// </summary>
        private readonly ConcurrentDictionary<DispatcherOperation, BuilderSettings> previousMessage = new ConcurrentDictionary<DispatcherOperation, BuilderSettings>();
        private readonly DialogProvider activeVersion = new DialogProvider();
        /// <summary>
        /// Laggy timers. Every access locks on the list itself, and readers receive a copy through
        /// ToggleImage.
        /// </summary>
        private readonly List<BuilderSettings> propStoreMap = new List<BuilderSettings>();

        public PathCollection()
        {
            LaggyCompletionTimeThresholdMilliseconds = currentFilter;
        }

        private static readonly SeverityTraceSource wrapperList = new SeverityTraceSource("OperationsTracker");

        public uint LaggyCompletionTimeThresholdMilliseconds
        {
            get
            {
                return optionsSet;
            }
            set => optionsSet = value;
        }

        public DialogProvider CopyComponent => activeVersion;

        public BuilderSettings[] ToggleImage
        {
            get
            {
                lock (propStoreMap)
                {
                    return propStoreMap.ToArray();
                }
            }
        }

        public void SelectDomain()
        {
            previousMessage.Clear();
            foreach (var counter in activeVersion.SelectPartition)
            {
                counter.UnregisterResource();
            }
            UnregisterNode();
        }

        public BuilderSettings TestNetwork(DispatcherOperation currentFilter)
        {
            var timer = new BuilderSettings(currentFilter);
            // TryAdd leaves an existing entry untouched when the operation is already tracked, but
            // the new timer is still offered to the monitors and returned.
            previousMessage.TryAdd(currentFilter, timer);
            foreach (var monitor in activeVersion.SelectPartition)
            {
                monitor.CheckPartition(timer);
            }
            return timer;
        }

        public BuilderSettings UnregisterResource(DispatcherOperation currentFilter)
        {
            // Returns null for an operation that is not tracked. Otherwise the timer gets
            // UnregisterToolbox and stays in the dictionary.
            if (!previousMessage.TryGetValue(currentFilter, out BuilderSettings timer))
            {
                return null;
            }
            timer.UnregisterToolbox();
            return timer;
        }

        public BuilderSettings SearchDeployment(DispatcherOperation currentFilter)
        {
            if (!previousMessage.TryRemove(currentFilter, out BuilderSettings timer))
            {
                return null;
            }
            // ShouldTrace is checked first, so the trace call and its arguments run only when
            // verbose tracing is enabled.
            if (wrapperList.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                wrapperList.CopyComponent(TraceEventType.Verbose, 0, "{0} took {1} ms to complete", timer.UnregisterNode, timer.ToggleReference);
            }
            foreach (var counter in activeVersion.SelectPartition)
            {
                counter.DeployAddin(timer);
            }
            // The comparison is strictly greater: with the default 20 ms threshold, a 20 ms
            // operation is not recorded, but a 21 ms one is.
            if (timer.ToggleReference > LaggyCompletionTimeThresholdMilliseconds)
            {
                DisposeVector(timer);
            }
            return timer;
        }

        public BuilderSettings CleanContext(DispatcherOperation currentFilter)
        {
            // Removal and monitor notification match SearchDeployment, but there is no trace
            // output and no laggy recording.
            if (!previousMessage.TryRemove(currentFilter, out BuilderSettings timer))
            {
                return null;
            }
            foreach (var counter in activeVersion.SelectPartition)
            {
                counter.DeployAddin(timer);
            }
            return timer;
        }

        public void UnregisterNode()
        {
            lock (propStoreMap)
            {
                propStoreMap.Clear();
            }
        }

        private void DisposeVector(BuilderSettings currentFilter)
        {
            lock (propStoreMap)
            {
                propStoreMap.Add(currentFilter);
            }
        }

        /// <summary>
        /// The finalizer passes false, which does no work. Only Dispose clears state, and
        /// SuppressFinalize then skips the finalizer.
        /// </summary>
        ~PathCollection()
        {
            DisableDevice(false);
        }

        public void Dispose()
        {
            DisableDevice(true);
            GC.SuppressFinalize(this);
        }

#region IDisposable members
        private void DisableDevice(bool currentFilter)
        {
            if (!currentFilter)
            {
                return;
            }
            SelectDomain();
        }
#endregion
    }
}
