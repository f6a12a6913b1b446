using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace UIFramework
{
    /// <summary>
    ///     This class passes states of views to a handler running on the application's
    ///     Dispatcher thread.
    ///
    ///     It uses a locked Dictionary to store the latest pending state per state type,
    ///     and dispatches callbacks to the dispatcher after storing the state.
    ///     When called back at dispatcher level, the pending state is removed and
    ///     handed to the handler.
    /// </summary>

    internal class PackageMemoryResolver : IDisposable

    {
        #region Constructor

        public PackageMemoryResolver(ServerCollectionMemoryResolver stateHandler, int capacity = 2)
        {
            PriroraAssert.Assert(stateHandler != null);
            _stateHandler = stateHandler;
            // Capacity is only an initial size; the dictionary holds at most one pending state per
            // state type.
            _pendingStates = new Dictionary<Type, PendingState>(capacity);
            // The delegate is created once and reused for every BeginInvoke rather than built on
            // each send.
            _dispatcherCallback = DispatcherCallback;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Captured once when the type is first used, so Application.Current must already exist by
        /// then or every later access asserts.
        /// </summary>
        private static readonly Dispatcher _dispatcher = Application.Current.Dispatcher;

        private static readonly SeverityTraceSource _traceSource = new SeverityTraceSource("StateApplier");

        private bool _disposed = false;

        private readonly Dictionary<Type, PendingState> _pendingStates;
        #endregion

        #region Public Members

        public static Dispatcher ListProcess
        {
            get
            {
                PriroraAssert.Assert(_dispatcher != null, "Asked for dispatcher but it was null.");
                return _dispatcher;
            }
        }

        #endregion

        /// <summary>
        ///     Send a state associated with a particular state type and id.
        ///
        ///     When called on the dispatcher thread and deferred is false, the handler
        ///     is called at once. Otherwise the state replaces any pending state of the
        ///     same type, and a dispatcher callback is queued unless one is already
        ///     pending for the same id.
        ///
        ///     Return false if the state could not be sent (because the object was
        ///     already disposed).
        /// </summary>

        #region Public Methods

        public bool JoinVector<T>(T state, int id, bool deferred = false) where T : class
        {
            PriroraAssert.Assert(state != null);
            Type stateType = typeof(T);
            lock (_pendingStates)
            {
                // The handler is null only after Dispose, so this is the disposed check that makes
                // the method return false.
                if (_stateHandler == null)
                {
                    return false;
                }

                if (!deferred && ListProcess.CheckAccess())
                {
                    _pendingStates.Remove(stateType);
                    // The handler runs inside the lock, so a concurrent Dispose waits until it
                    // returns and cannot clear the handler mid-call.
                    _stateHandler(stateType, id, state);
                }
                else
                {
                    // A callback is queued only when no pending state of this type exists or the
                    // pending one has a different id. A newer state with the same id just replaces
                    // the stored one, so the already queued callback delivers the newest value.
                    // Example: three sends of type A with id 7 before the dispatcher runs queue
                    // one callback and deliver only the third state.
                    bool needsCallback = !_pendingStates.ContainsKey(stateType) || !(_pendingStates[stateType].Id == id);
                    _pendingStates[stateType] = new PendingState(id, state);
                    
                    if (needsCallback)
                    {
                        // The type and id travel as callback arguments so the callback can tell
                        // whether its state is still the one stored.
                        _dispatcher.BeginInvoke(_dispatcherCallback, DispatcherPriority.Normal, stateType, id);
                    }
                }
            }
            return true;
        }

        #endregion

        #region Dispatcher thread processing

        /// <summary>
        /// Called on the dispatcher thread. Removes the pending state for the given type
        /// and passes it to the handler if its id matches the id of the callback.
        /// </summary>

        private void DispatcherCallback(object stateTypeArg, object idArg)
        {
            PriroraAssert.Assert(ListProcess.CheckAccess(), "This method should only be called directly from the Dispatcher");

            PriroraAssert.Assert(stateTypeArg != null && idArg != null, "Called back with null arg(s)");

            try
            {
                Type stateType = stateTypeArg as Type;
                PriroraAssert.Assert(stateType != null, "State argument expected to be of type " + typeof (Type));

                int? id = idArg as int?;
                PriroraAssert.Assert(id.HasValue, "ID argument expected to be of type " + typeof (int));

                // Other threads may store new states while we are here, so guard the dictionary.
                lock (_pendingStates)
                {
                    PendingState pending;
                    // A callback whose id no longer matches the stored state does nothing; the
                    // callback queued for the newer id delivers it. If a later callback for the
                    // same type already took the state, TryGetValue fails and nothing is delivered
                    // twice.
                    if (_pendingStates.TryGetValue(stateType, out pending) && id.HasValue && pending != null && id.Value == pending.Id)
                    {
                        _pendingStates.Remove(stateType);

                        // Dispose may have run between queuing and this callback; the dictionary
                        // is then empty, and this check is a second guard.
                        if (_stateHandler != null)
                        {
                            // The handler is called while the lock is held, so other threads
                            // sending states block until it returns.
                            _stateHandler(stateType, pending.Id, pending.State);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("DispatcherCallback: Encountered exception {0}", ex));
                // Exceptions are logged and swallowed unless the process is set to terminate on
                // unhandled exceptions, in which case they are rethrown onto the dispatcher.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        #endregion

        private class PendingState
        {
            #region Constructors

            public PendingState(int id, object state)
            {
                Id = id;
                State = state;
            }

            #endregion

            #region Public Properties

            public int Id
            {
                get
                {
                    return _id;
                }
                private set
                {
                    _id = value;
                }
            }

            public object State
            {
                get
                {
                    return _state;
                }
                private set
                {
                    _state = value;
                }
            }

            #endregion

            #region Private Members

            private int _id;

            private object _state;

            #endregion
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Data Members

        private Action<object, object> _dispatcherCallback;
        private ServerCollectionMemoryResolver _stateHandler;

        #endregion

        /// <summary>
        /// A callback that is passed a state together with its type and id.
        /// </summary>
        public delegate void ServerCollectionMemoryResolver(Type stateType, int id, object state);

        /// <summary>
        ///     Handle PackageMemoryResolver disposal. This method makes it safe to call Dispose more than once.
        ///
        ///     It may be called from a thread other than the dispatcher thread, so access
        ///     to the data structure is locked, so that our handler is not called after
        ///     we have cleared the data!
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Prevent dispatcher thread from using our dictionary while we clear it.
            if (disposing && !_disposed)
            {
                // Taking the same lock as the send and callback paths means no handler call can
                // overlap the clearing, and none starts after it.
                lock (_pendingStates)
                {
                    _dispatcherCallback = null;

                    _stateHandler = null;
                    _pendingStates.Clear();
                }
                // Set outside the lock, so two threads calling Dispose at once may both clear;
                // clearing twice is harmless.
                _disposed = true;
            }
        }
    }
}
