/*
 * Coalesces state updates keyed by their type and applies them through a single delegate on a WPF
 * dispatcher thread. TestEmulator applies a state at once when called on the dispatcher thread.
 * Otherwise it stores the latest state for that type and queues DispatcherCallback, which later
 * applies whatever is still pending. All access to the pending table and the delegate happens
 * under a lock on that table. Dispose clears both, so later submissions return false and queued
 * callbacks find nothing to apply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace UIFramework
{
    internal class ControlLayoutDatabaseEditor : IDisposable
    {
        #region Private Types
        /// <summary>
        /// Snapshot of the latest submitted state for one type, paired with the id that scheduled
        /// its callback.
        /// </summary>
        private class PendingState
        {
            private readonly int id;
            private readonly object state;

            public PendingState(int id, object state)
            {
                this.id = id;
                this.state = state;
            }

            public int Id
            {
                get { return id; }
            }

            public object State
            {
                get { return state; }
            }
        }
        #endregion

        #region Public Types and Data
        public delegate void ActionEditorDatabaseEditor(Type stateType, int id, object state);

        #endregion

        #region Private Static Data
        static private readonly SeverityTraceSource traceSource = new SeverityTraceSource("StateApplier");
        #endregion

        #region Private Data
        private Dispatcher dispatcher;
        private bool disposed;
        private readonly Dictionary<Type, PendingState> pendingStates;
        private Action<object, object> dispatcherCallback;
        private ActionEditorDatabaseEditor applyAction;
        #endregion

        #region Constructor
        public ControlLayoutDatabaseEditor(ActionEditorDatabaseEditor applyAction, int capacity = 2)
        {
            this.applyAction = applyAction;

            pendingStates = new Dictionary<Type, PendingState>(capacity);
            dispatcherCallback = DispatcherCallback;
            // The dispatcher is taken from the current WPF application at construction and can be
            // replaced later through DisconnectStub.
            this.dispatcher = System.Windows.Application.Current.Dispatcher;
        }
        #endregion

        #region Public Properties
        public Dispatcher SortStream
        {
            get { return dispatcher; }
        }
        #endregion

        #region Public Methods
        public void DisconnectStub(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public bool TestEmulator<T>(T state, int id, bool deferToIdle, bool forceAsync = false)
            where T : class
        {
            var stateType = typeof(T);

            lock (pendingStates)
            {
                // After Dispose the delegate is null, so submissions are refused.
                if (applyAction == null)
                    return false;

                if (!forceAsync && SortStream.CheckAccess())
                {
                    // Dropping the pending entry makes any already queued callback for this type
                    // find nothing and skip, so an older state never overwrites this one.
                    pendingStates.Remove(stateType);
                    applyAction(stateType, id, state);
                    return true;
                }

                // A callback is queued only for a new type or a changed id. Submitting (T, 1)
                // twice queues one callback, which applies the second state. Submitting (T, 2)
                // while 1 is pending queues another callback, and the first one then skips.
                var isNew = !pendingStates.ContainsKey(stateType)
                                    || pendingStates[stateType].Id != id;
                pendingStates[stateType] = new PendingState(id, state);
                if (isNew)
                {
                    dispatcher.BeginInvoke(dispatcherCallback, deferToIdle ? DispatcherPriority.ApplicationIdle : DispatcherPriority.Normal, stateType, id);
                }
            }

            return true;
        }

        private void DispatcherCallback(object typeArg, object idArg)
        {
            try
            {
                var stateType = typeArg as Type;
                // The boxed int unboxes here, and anything else gives null, which fails the check
                // below.
                var id = idArg as int?;

                lock (pendingStates)
                {
                    PendingState pending;
                    // Applying only when the queued id matches the pending id keeps a superseded
                    // callback from acting on a newer entry.
                    if (pendingStates.TryGetValue(stateType, out pending)
                        && id != null
                        && pending != null
                        && id == pending.Id)
                    {
                        pendingStates.Remove(stateType);
                        applyAction(stateType, pending.Id, pending.State);
                    }
                }
            }
            catch (Exception ex)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, String.Format("DispatcherCallback: Encountered exception {0}", ex));
                // Exceptions are always traced and are rethrown only when this process-wide
                // setting is true; otherwise they are swallowed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                // Clearing under the lock means a callback already running finishes first, and
                // later ones find an empty table.
                lock(pendingStates)
                {
                    dispatcherCallback = null;
                    applyAction = null;
                    pendingStates.Clear();
                }
                disposed = true;
            }
        }
        #endregion
    }
}
