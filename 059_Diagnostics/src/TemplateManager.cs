using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Embodies the tracking model for operations on the current dispatcher.
    /// Also maintains a list of laggy operations.
    /// </summary>
    internal sealed class TemplateManager : IDisposable
    {
        /// <summary>
        /// Default laggy threshold in milliseconds.
        /// </summary>
        public const uint nameInstance = 20u;
        private static readonly SeverityTraceSource _traceSource = new SeverityTraceSource("OperationsTracker");
        private uint _laggyThresholdMilliseconds;
        /// <summary>
        /// Operations in flight, keyed by dispatcher operation. The dispatcher hooks write to it
        /// concurrently, so it is a concurrent dictionary and needs no lock.
        /// </summary>
        private readonly ConcurrentDictionary<DispatcherOperation, FormType> _currentOperations =
            new ConcurrentDictionary<DispatcherOperation, FormType>();
        private readonly IconLayout _monitors = new IconLayout();
        /// <summary>
        /// Guarded by locking the list itself, because readers and writers run on different
        /// threads.
        /// </summary>
        private readonly List<FormType> _laggyOperations = new List<FormType>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateManager"/> class.
        /// </summary>
        public TemplateManager()
        {
            LaggyCompletionTimeThresholdMilliseconds = nameInstance;
        }

        /// <summary>
        /// In UI applications, typically each operation completion should usually complete in under about 20ms(the
        /// precise value depends on the character of the application), otherwise input becomes laggy.
        /// </summary>
        public uint LaggyCompletionTimeThresholdMilliseconds
        {
            get { return _laggyThresholdMilliseconds; }
            set { _laggyThresholdMilliseconds = value; }
        }

        /// <summary>
        /// Enables clients to subscribe monitors for listen to operation changes.
        /// </summary>
        public IconLayout ViewAction
        {
            get { return _monitors; }
        }

        /// <summary>
        /// Returns a snapshot of laggy operations. Note that this method is relatively expensive and you
        /// should both rarely use it and cache the return value. 
        /// </summary>
        public FormType[] FormatFile
        {
            get
            {
                lock (_laggyOperations)
                {
                    return _laggyOperations.ToArray();
                }
            }
        }

        /// <summary>
        /// Resets all the information recorded by this class - both the record of current and laggy operations - 
        /// and clears the hits recorded by all subscribed monitors.
        /// </summary>
        public void ExitMethod()
        {
            // Clearing in-flight records means operations already queued are never counted as
            // laggy when they finish, because RemoveView will not find them.
            _currentOperations.Clear();
            foreach (var monitor in _monitors.SaveStore)
            {
                monitor.SelectForm();
            }
            NavigateForm();
        }

        /// <summary>
        /// Called from the type of dispatcher hook responsible for tracking of operations when a new operation
        /// has been posted to this dispatcher.
        /// </summary>
        public FormType SortForm(DispatcherOperation operation)
        {
            var type = new FormType(operation);
            // TryAdd ignores an operation that is already tracked, but monitors are still notified
            // below with the new instance.
            _currentOperations.TryAdd(operation, type);
            //notify monitor
            foreach (var monitor in _monitors.SaveStore)
            {
                monitor.ExitContext(type);
            }
            return type;
        }

        /// <summary>
        /// Called from the type of dispatcher hook responsible for tracking of operations when an
        /// operation is about to begin executing.
        /// </summary>
        public FormType SelectForm(DispatcherOperation operation)
        {
            NetworkInvoker.ExitContext(operation != null);

            FormType item;
            // Operations posted before tracking began, or before a reset, are not in the map and
            // yield null.
            if (!_currentOperations.TryGetValue(operation, out item))
            {
                return null;
            }
            item.DisconnectTreeNode();
            return item;
        }

        /// <summary>
        /// Called from the type of dispatcher hook responsible for tracking of operations when an operation
        /// is aborted prior to execution.
        /// </summary>
        public FormType ViewFunction(DispatcherOperation operation)
        {
            NetworkInvoker.ExitContext(operation != null);

            FormType value;
            if (!_currentOperations.TryGetValue(operation, out value))
            {
                return null;
            }
            value.BuildStore();
            return value;
        }

        /// <summary>
        /// Called from the type of dispatcher hook responsible for tracking of operations when a recorded operation
        /// is finished (either by completing or by being aborted).
        /// </summary>
        public FormType RemoveView(DispatcherOperation operation)
        {
            NetworkInvoker.ExitContext(operation != null);

            FormType item;
            // Removal, not lookup, so a finished operation is recorded only once; a second end
            // event returns null.
            if (!_currentOperations.TryRemove(operation, out item))
            {
                return null;
            }
            // Checked first to avoid formatting the message when verbose tracing is off.
            if (_traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                _traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0} took {1} ms to complete", item.NavigateForm,
                    item.DetachTextFile);
            }

            foreach (var monitor in _monitors.SaveStore)
            {
                // Monitors are notified before the laggy check, so they also see operations that
                // finish under the threshold.
                monitor.ClearComponent(item);
            }

            // Strictly greater: an operation taking exactly the threshold is not laggy.
            if (item.DetachTextFile > LaggyCompletionTimeThresholdMilliseconds)
            {
                AddLaggyOperation(item);
            }

            return item;
        }

        /// <summary>
        /// Stop recording the operation with the specified information (prior to it being ended). This is used
        /// for nested dispatcher frames(eg modal dialogs). While the frames are being processed the wait time
        /// shouldn't actually be considered laggy, so internally we just remove the operation being waited for
        /// before the new frame is started.
        /// </summary>
        public FormType BatchBuildNetwork(DispatcherOperation operation)
        {
            NetworkInvoker.ExitContext(operation != null);

            FormType ended;
            // After this removal the later RemoveView for the same operation finds nothing, so the
            // time spent in the nested frame is never judged laggy.
            if (!_currentOperations.TryRemove(operation, out ended))
            {
                return null;
            }

            foreach (var monitor in _monitors.SaveStore)
            {
                monitor.ClearComponent(ended);
            }

            return ended;
        }

        /// <summary>
        /// Clears records of laggy operations, but doesn't clear those for operations which are currently in progress.
        /// </summary>
        public void NavigateForm()
        {
            lock (_laggyOperations)
            {
                _laggyOperations.Clear();
            }
        }

        /// <summary>
        /// Marks an operation as laggy, which makes it available to client code querying for 
        /// laggy operations.
        /// </summary>
        private void AddLaggyOperation(FormType operation)
        {
            NetworkInvoker.ExitContext(operation != null);
            lock (_laggyOperations)
            {
                _laggyOperations.Add(operation);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            // Dispose only clears recorded state; nothing unmanaged is held.
            ExitMethod();
        }
    }
}
