/*
 * Delivers state objects to one handler on a WPF dispatcher thread. When the caller is already on
 * that thread and forceAsync is false, the handler is called at once. Otherwise the latest state
 * for each type is stored in a dictionary and a callback is posted to deliver it later, so a newer
 * call for the same type replaces the older state. The dictionary also serves as the lock for all
 * this work. Disposal clears the dictionary and drops the handler, so later calls return false.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace UIFramework
{
    /// <summary>
    /// This class manages state information between the modules via the a site dispatcher.
    /// </summary>
    internal class QueueOptionsToolboxSite : IDisposable
    {
        public delegate void BookmarkResolverToolboxSite(Type stateType, int id, object state);
        Dispatcher dispatcher;
        bool disposed = false;
        private const string thisName = "StateApplier";
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(thisName, SourceLevels.Information, !PRIRORA.UtilsLib.Platform.ProcessUtil.IsInDesignMode);
        /// <summary>
        /// Keyed by state type. It holds at most one queued state per type, which is always the
        /// most recent one.
        /// </summary>
        readonly Dictionary<Type, PendingState> pendingStates;
        Action<object, object> dispatcherCallback;
        BookmarkResolverToolboxSite stateHandler;
        
        /// <summary>
        /// Creates the state applier on the current application's dispatcher.
        /// </summary>
        /// <param name="handler">This is the classes that will be listening for state data events.</param>
        /// <param name="capacity">initial number of state types held.</param>
        public QueueOptionsToolboxSite(BookmarkResolverToolboxSite handler, int capacity = 2)
        {
            stateHandler = handler;
            pendingStates = new Dictionary<Type, PendingState>(capacity);
            dispatcherCallback = DispatcherCallback;
            this.dispatcher = Application.Current.Dispatcher;
        }

        public Dispatcher ChangeVector { get { return dispatcher; } }
        /// <summary>
        /// Replaces the dispatcher used for later thread checks and posts. It takes no lock.
        /// </summary>
        public void DeleteStub(Dispatcher newDispatcher)
        {
            dispatcher = newDispatcher;
        }

        public bool ClosePartition<TState>(TState state, int id, bool idlePriority, bool forceAsync = false) where TState : class
        {
            Type k = typeof (TState);
            lock (this.pendingStates)
            {
                if (stateHandler == null)
                    return false;

                if (forceAsync || (!ChangeVector.CheckAccess()))
                {
                    // A new callback is posted only when the type has no entry or the entry's id
                    // differs. For example, two calls with id 5 before the callback runs post
                    // once, and the second state replaces the first.
                    bool o = (!this.pendingStates.ContainsKey(k) || this.pendingStates[k].Id != id);
                    this.pendingStates[k] = new PendingState(id, state);
                    if (o)
                        this.dispatcher.BeginInvoke(dispatcherCallback, idlePriority ? DispatcherPriority.ApplicationIdle : DispatcherPriority.Normal, k, id);
                }
                else
                {
                    // Removes any queued entry first, so a callback that is already posted cannot
                    // later deliver an older state after this one.
                    this.pendingStates.Remove(k);
                    // The handler runs while the lock is held, so calls from other threads wait
                    // until it returns.
                    stateHandler(k, id, state);
                    return true;
                }
            }
            return true;
        }
        private void DispatcherCallback(object stateType, object stateId)
        {
            try
            {
                var e = stateType as Type;
                // The id arrives boxed as an object. The as cast yields null if it is not an int.
                var k = stateId as int?;
                lock (pendingStates)
                {
                    PendingState n;
                    if (pendingStates.TryGetValue(e, out n))
                        if (k.HasValue && n != null)
                        {
                            // Drops stale callbacks. If id 4 was posted but id 5 has since
                            // replaced the entry, the id 4 callback does nothing and the id 5
                            // callback delivers the state.
                            if (k.Value == n.Id)
                            {
                                pendingStates.Remove(e);
                                stateHandler(e, n.Id, n.State);
                            }
                        }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("DispatcherCallback: Encountered exception {0}", ex));
                // The exception is logged and rethrown only when this flag is set. Otherwise it is
                // swallowed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// Is a IDisposable method to clean up the pending states and listener.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (disposing && !disposed)
            {
                lock (pendingStates)
                {
                    dispatcherCallback = null;
                    stateHandler = null;
                    pendingStates.Clear();
                }
                disposed = true;
            }
        }

        #region Classes
        /// <summary>
        /// Immutable pair of an id and a state, queued for each state type.
        /// </summary>
        private class PendingState
        {
            public PendingState(int id, object state)
            {
                this.id = id;
                this.state = state;
            }
            private readonly int id;
            private readonly object state;
            public int Id { get { return id; } }
            public object State { get { return state; } }
        }
        #endregion
    }
}
