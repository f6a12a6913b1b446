using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace UIFramework
{
    /// <summary>
    /// The lock on pendingStates guards the dictionary from any thread and the UI callback.
    /// </summary>
    internal class StateApplier : IDisposable
    {
        public delegate void StateAppliedCallback(Type stateType, int id, object state);

        private Dispatcher dispatcher;
        private bool disposed;
        private readonly Dictionary<Type, PendingState> pendingStates;
        private Action<object, object> dispatcherCallback;
        private StateAppliedCallback stateCallback;

        public Dispatcher CurrentDispatcher => dispatcher;

        public StateApplier(StateAppliedCallback callback, int capacity = 2)
        {
            stateCallback = callback;
            pendingStates = new Dictionary<Type, PendingState>(capacity);
            // Cached once so every BeginInvoke reuses the same delegate instance.
            dispatcherCallback = OnDispatcherCallback;
            this.dispatcher = System.Windows.Application.Current.Dispatcher;
        }

        public void SetDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Fire and forget call to change the active state.
        /// </summary>
        /// <typeparam name="T">State to apply</typeparam>
        /// <param name="state">The state object to set</param>
        /// <param name="id">A unique ID that is returned in the callback</param>
        /// <param name="idlePriority">Post the state change with ApplicationIdle priority instead of Normal priority</param>
        /// <param name="alwaysPost">Post the state change to the UI thread even when called on the UI thread.</param>
        /// <returns>True: either the state was applied immediately or the state change was posted to the UI thread; false once disposed.</returns>
        public bool ApplyState<T>(T state, int id, bool idlePriority, bool alwaysPost = false) where T : class
        {
            var stateType = typeof(T);
            lock (this.pendingStates)
            {
                if (stateCallback == null)
                    return false;

                // Posting also happens on the UI thread when alwaysPost is set, so the callback
                // never runs inside the caller.
                if (alwaysPost || !CurrentDispatcher.CheckAccess())
                {
                    // A post is only queued when no entry exists for this type or the pending id
                    // differs; a repeat with the same id just replaces the stored state, and the
                    // already queued callback delivers the newest one.
                    var needsPost = !this.pendingStates.ContainsKey(stateType) || this.pendingStates[stateType].Id != id;

                    // Overwriting keeps only the latest state per type; earlier states whose post
                    // is still queued are dropped, because their callback will find a different id
                    // and do nothing.
                    this.pendingStates[stateType] = new PendingState(id, state);

                    if (needsPost)
                    {
                        this.dispatcher.BeginInvoke(dispatcherCallback,
                            idlePriority ? DispatcherPriority.ApplicationIdle : DispatcherPriority.Normal, stateType,
                            id);
                    }
                }
                else
                {
                    // On the UI thread the state is applied synchronously while the lock is held,
                    // and any pending entry for the type is dropped.
                    this.pendingStates.Remove(stateType);
                    stateCallback(stateType, id, state);
                    return true; //Immediately invoked the state, return true
                }
            }

            return true; //Successfully posted the state change to the dispatcher, return true
        }

        /// <summary>
        /// "stateType,id" is assumed to be a unique bundled object
        /// </summary>
        /// <param name="stateType">The type of state being reporting (IE StyleState or TopicState)</param>
        /// <param name="id">The id of the state change being reported</param>
        private void OnDispatcherCallback(object stateType, object id)
        {
            try
            {
                var type = stateType as Type;
                var stateId = id as int?;

                lock (pendingStates)
                {
                    // A queued callback whose id no longer matches the stored entry is stale and
                    // is ignored, so each type reaches the state callback at most once per stored
                    // entry.
                    if (pendingStates.TryGetValue(type, out var pending) && stateId.HasValue && pending != null &&
                        stateId.Value == pending.Id)
                    {
                        // Removing before invoking lets the next ApplyState for this type queue a
                        // fresh post.
                        pendingStates.Remove(type);

                        //If there are no longer any pending call outs from another thread.
                        //then do the call back on the main gui thread.
                        stateCallback(type, pending.Id, pending.State);
                    }
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("DispatcherCallback: Encountered exception {0}", e));
                // Rethrowing from a dispatcher callback lets the exception reach the dispatcher's
                // unhandled exception handling.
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
            // Repeated Dispose calls return early.
            if (!disposing || disposed) return;

            lock (pendingStates)
            {
                // After disposal a callback already queued on the dispatcher finds no pending
                // entry and skips the state callback.
                dispatcherCallback = null;
                stateCallback = null;
                pendingStates.Clear();
            }

            disposed = true;
        }

        private class PendingState
        {
            private readonly int id;
            private readonly object state;

            public int Id => id;
            public object State => state;

            public PendingState(int id, object state)
            {
                this.id = id;
                this.state = state;
            }
        }
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("StateApplier");
    }
}
