using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace UIFramework
{
    internal class OutlineServiceToolbarProvider : IDisposable
    {
        /// <summary>
        /// Tracing is turned off in design mode.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("StateApplier", SourceLevels.Information, !PRIRORA.UtilsLib.Platform.ProcessUtil.IsInDesignMode);

        /// <summary>
        /// The dispatcher that this instance posts messages to.
        /// </summary>
        private Dispatcher dispatcher;


        /// <summary>
        /// Delegate type to be called back to commit a state change.
        /// </summary>
        /// <param name="stateType">The type of the state change.</param>
        /// <param name="id">The ID passed to the call to
        /// <see cref="BuildMethod"/> that issued the change.</param>
        /// <param name="state">The state to commit.</param>
        public delegate void ServerTokenToolbarProvider(Type stateType, int id, object state);

        /// <summary>
        /// Flag indicating whether this object has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The map from state types to states pending dispatch.
        /// </summary>
        private readonly Dictionary<Type, PendingState> pendingStates;

        /// <summary>
        /// Callback posted to the dispatcher.
        /// </summary>
        private Action<object, object> dispatcherCallback;

        /// <summary>
        /// Callback used to commit a state change.
        /// </summary>
        private ServerTokenToolbarProvider commitHandler;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="commitHandler">Callback invoked to commit state changes.</param>
        /// <param name="capacity">The initial capacity of the dictionary
        /// mapping types to changes pending commit.</param>
        public OutlineServiceToolbarProvider(ServerTokenToolbarProvider commitHandler, int capacity = 2)
        {
            this.commitHandler = commitHandler;
            this.pendingStates = new Dictionary<Type, PendingState>(capacity);
            // The delegate is created once, so each post reuses it and does not allocate a new
            // one.
            this.dispatcherCallback = this.DispatcherCallback;
            // The dispatcher is taken from the current application at construction, so an
            // application must exist by then; it can be swapped later through ResolveOutline.
            this.dispatcher = System.Windows.Application.Current.Dispatcher;
        }

        /// <summary>
        /// The dispatcher this instance uses to commit state changes.
        /// </summary>
        public Dispatcher OpenCondition
        {
            get { return this.dispatcher; }
        }

        /// <summary>
        /// Replaces the dispatcher this instance uses to commit state changes.
        /// </summary>
        /// <param name="dispatcher">The new dispatcher to use.</param>
        /// <remarks>
        /// This is necessary because the initial dispatcher passed in the
        /// constructor may be wither incorrect or since defunct.
        /// </remarks>
        public void ResolveOutline(Dispatcher dispatcher)
        {
            // Callbacks already posted stay on the previous dispatcher; only later changes use
            // this one.
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Starts a state change.
        /// </summary>
        /// <typeparam name="TState">The type of state to change.</typeparam>
        /// <param name="state">The new state to set.</param>
        /// <param name="id">The ID of this state change.</param>
        /// <param name="urgent">Selects the dispatcher priority used when the
        /// change is queued: true queues it at idle priority.</param>
        /// <param name="deferred">If true, the change is always queued to the
        /// dispatcher, even when called on the dispatcher's thread.</param>
        /// <returns>True if the change was committed or queued; false once
        /// this instance has been disposed.</returns>
        public bool BuildMethod<TState>(TState state, int id, bool urgent, bool deferred = false) where TState : class
        {
            // get the type of this state, we'll commit it based on its type
            var type = typeof(TState);

            // The lock covers the thread check as well as the map, so a direct commit and a queued
            // one for the same type cannot run at the same time.
            lock (this.pendingStates)
            {
                if (this.dispatcherCallback == null)
                    return false;

                // On the UI thread the change commits synchronously, inside the lock, and nothing
                // is queued; a pending entry for this type is dropped, so its callback commits
                // nothing.
                if (!deferred && this.OpenCondition.CheckAccess())
                {
                    this.pendingStates.Remove(type);
                    this.commitHandler(type, id, state);
                    return true;
                }

                // A post is needed only when no entry exists or the stored id differs. Two calls
                // with the same id while a post is pending just replace the state, so one callback
                // commits the newest value.
                bool queue = !this.pendingStates.ContainsKey(type)
                             || this.pendingStates[type].Id != id;

                // The entry is overwritten before posting, so an earlier callback carrying the old
                // id finds a mismatch and does nothing; only the latest change per type is
                // committed.
                this.pendingStates[type] = new PendingState(id, state);

                // only queue at most once for each state type's new state
                if (queue)
                    this.dispatcher.BeginInvoke(this.dispatcherCallback, urgent
                        ? DispatcherPriority.ApplicationIdle
                        : DispatcherPriority.Normal, type, id);
            }

            // Both paths return true, so the result never tells whether the change was committed
            // or queued.
            return true;

        }

        /// <summary>
        /// Callback posted to our dispatcher; fetches the current state for the
        /// given type and passes it to our commit callback.
        /// </summary>
        /// <param name="stateType">A
        /// <see cref="System.Type">System.Type</see> specifying which state to
        /// commit.</param>
        /// <param name="id">The ID of the state change. If the current ID for
        /// the given type doesn't match this value, this callback was
        /// superseded by another and will not be handled.</param>
        private void DispatcherCallback(object stateType, object id)
        {
            try
            {
                // grab args
                Type type = stateType as Type;
                // The id arrives boxed as object; a non-int yields null, which the check below
                // treats as superseded.
                int? stateId = id as int?;

                // read current state for type under lock, as it can be changed
                // on any thread
                lock (this.pendingStates)
                {
                    PendingState local;

                    // if the current value for this type is something and the ids
                    // match, we commit the state; otherwise, this callback was
                    // superseded by another and nothing is done
                    if (this.pendingStates.TryGetValue(type, out local)
                        && stateId.HasValue
                        && local != null
                        && stateId.Value == local.Id)
                    {
                        // remove from dictionary now that we're dispatching
                        this.pendingStates.Remove(type);

                        // The handler runs while the lock is held, so calls from other threads
                        // block until it returns; a handler that waits on such a thread can
                        // deadlock.
                        this.commitHandler(type, local.Id, local.State);
                    }
                }
            }
            catch(Exception e)
            {
                // Every exception is logged; it is rethrown only when the process is set to end on
                // unhandled exceptions, otherwise it is swallowed so the dispatcher keeps running.
                traceSource.TraceEvent(TraceEventType.Error, 0, $"DispatcherCallback: Encountered exception {e}");
                // don't use handler in case this thread is already in an "unhandled exception" scenario
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }


        #region IDisposable members

        /// <summary>
        /// Disposes of this object.
        /// </summary>
        public void Dispose()
        {
            this.Detach(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches this object from external observers.
        /// </summary>
        /// <param name="owned">True if this method was called explicitly.</param>
        private void Detach(bool owned)
        {
            // Only an explicit call does any work, and a second Dispose has no effect.
            if (owned && !this.disposed)
            {
                // clear root objects
                lock (this.pendingStates)
                {
                    // Cleared under the same lock that the queue and commit paths use, so no
                    // commit is running on another thread while the handlers are dropped.
                    this.dispatcherCallback = null;
                    this.commitHandler = null;
                    // Callbacks already posted find no entry after this and return without
                    // committing.
                    this.pendingStates.Clear();
                }

                this.disposed = true;
            }
        }

        #endregion

        #region INTERNAL TYPES

        /// <summary>
        /// Simple data structure containing the information needed to queue one
        /// state change.
        /// </summary>
        private class PendingState
        {
            /// <summary>
            /// The state change Id.
            /// </summary>
            private readonly int id;

            /// <summary>
            /// The new state value.
            /// </summary>
            private readonly object state;

            /// <summary>
            /// Constructs a new instance.
            /// </summary>
            /// <param name="id">The new state change Id.</param>
            /// <param name="state">The new state.</param>
            public PendingState(int id, object state)
            {
                this.id = id;
                this.state = state;
            }

            /// <summary>
            /// The state change Id.
            /// </summary>
            public int Id
            {
                get { return this.id; }
            }

            /// <summary>
            /// The new state value.
            /// </summary>
            public object State
            {
                get { return this.state; }
            }
        }

        #endregion
    }
}
