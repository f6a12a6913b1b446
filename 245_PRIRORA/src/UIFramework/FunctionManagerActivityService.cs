/*
 * Delivers state objects to a callback on the application's dispatcher thread, keeping at most one
 * pending state per state type. Calls from the dispatcher thread are delivered at once, while
 * calls from other threads, or with immediately set, store the newest state and post
 * DispatcherCallback. One lock on _stateMap is shared by the poster, the dispatcher callback and
 * Dispose, so a later post replaces an undelivered state of the same type.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace UIFramework
{
    class FunctionManagerActivityService : IDisposable
    {

        public delegate void SelectionDictionaryActivityService(Type stateType, int id, object state);

        #region Static members

        /// <summary>
        /// Read from Application.Current when the type is first initialized, so an Application must
        /// already exist by then.
        /// </summary>
        private static readonly Dispatcher _dispatcher = Application.Current.Dispatcher;
        private static readonly SeverityTraceSource _traceSource =
            new SeverityTraceSource("StateApplier");

        public static Dispatcher QuoteOptions
        {
            get
            {
                PriroraAssert.Assert(_dispatcher != null, "Asked for dispatcher but it was null.");
                return _dispatcher;
            }
        }
        #endregion Static members


        #region Constructors

        /// <summary>
        /// Capacity only presizes the per-type map; the map still grows past it.
        /// </summary>
        public FunctionManagerActivityService(SelectionDictionaryActivityService callback, int capacity = 2)
        {
            PriroraAssert.Assert(callback != null);
            _callback = callback;
            _stateMap = new Dictionary<Type, PendingState>(capacity);
            _dispatcherCallback = DispatcherCallback;
        }
        #endregion Constructors


        #region Public methods

        public bool DeployDockingPane<T>(T state, int id, bool immediately = false)
            where T : class
        {
            PriroraAssert.Assert(state != null);

            Type type = typeof(T);

            lock (_stateMap)
            {
                // A null callback means Dispose has run, so nothing is stored or posted and false
                // is returned.
                if (_callback == null)
                {
                    return false;
                }

                // On the dispatcher thread the state is delivered synchronously, and any pending
                // entry for the type is dropped so an already queued post finds nothing and cannot
                // later deliver an older state.
                if (!immediately && QuoteOptions.CheckAccess())
                {
                    _stateMap.Remove(type);
                    _callback(type, id, state);
                    return true;
                }

                // A post is needed only for a new type or a changed id: two calls with id 5 store
                // the second state under one post, while a later call with id 6 posts again and
                // the earlier id 5 post then finds a mismatch and skips.
                bool sendMessage = !_stateMap.ContainsKey(type) || (_stateMap[type].Id != id);
                _stateMap[type] = new PendingState(id, state);

                if (sendMessage)
                {
                    _dispatcher.BeginInvoke(_dispatcherCallback, DispatcherPriority.Normal,
                        new object[] { type, id });
                }
            }

            return true;
        }
        #endregion Public methods

        private bool _disposed;

        /// <summary>
        /// Clears the callbacks under the lock so posts still queued on the dispatcher find an
        /// empty map and deliver nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                lock (_stateMap)
                {
                    _dispatcherCallback = null;
                    _callback = null;
                    _stateMap.Clear();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Receives the type and id from the post and delivers only if the pending entry still has
        /// that id, so superseded posts do nothing.
        /// </summary>
        private void DispatcherCallback(object arg, object id)
        {
            PriroraAssert.Assert(QuoteOptions.CheckAccess(), "This method should only be called directly from the Dispatcher");
            PriroraAssert.Assert(arg != null && id != null, "Called back with null arg(s)");

            try
            {
                var type = arg as Type;
                PriroraAssert.Assert(type != null, "State argument expected to be of type " + typeof(Type));

                var actualId = id as int?;
                PriroraAssert.Assert(actualId != null, "ID argument expected to be of type " + typeof(int));

                lock (_stateMap)
                {
                    PendingState state;

                    if (_stateMap.TryGetValue(type, out state) &&
                        actualId != null && state != null && actualId.Value == state.Id)
                    {
                        // The entry is removed before the callback runs, so a new state posted
                        // during the callback is kept as pending.
                        _stateMap.Remove(type);

                        if (_callback != null)
                        {
                            _callback(type, state.Id, state.State);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _traceSource.TraceEvent(TraceEventType.Error, 0,
                    String.Format("DispatcherCallback: Encountered exception {0}", ex));
                // Otherwise the exception is swallowed after being traced.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess) { throw; }
            }
        }


        #region Helper classes

        /// <summary>
        /// Pairs an id with the newest state waiting for delivery for one type.
        /// </summary>
        private class PendingState
        {
            public PendingState(int id, object state)
            {
                Id = id;
                State = state;
            }

            public int Id { get; private set; }
            public object State { get; private set; }
        }
        #endregion Helper classes


        #region Private fields

        private readonly Dictionary<Type, PendingState> _stateMap;
        private Action<object, object> _dispatcherCallback;
        private SelectionDictionaryActivityService _callback;
        #endregion Private fields


        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Implementation of IDisposable
    }
}
