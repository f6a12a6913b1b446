namespace UIFramework
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Threading;

    using PRIRORA.Severity;

    /// <summary>
    /// Dispatches changes to a property as a lambda expression to the dispatcher thread, avoiding stack overflow.
    /// 
    /// <p> <see cref="TemplateDictionaryMethodTree"/> can handle arbitrarily long delays between two requests to switch the state
    ///     without running out of memory, but CPU time is not unlimited. Even setting a dependency property from
    ///     a method invoked by a dependency property setter can result in an stack overflow error after a few thousand
    ///     invocations. To avoid this, event-driven private methods of ViewModel classes should always set public
    ///     properties through this service, instead of setting them directly. The actual set operation is then
    ///     dispatched through the window message queue and not the stack, avoiding overflow.</p>
    ///
    /// <p> When some work depends on a particular state of a ViewModel object having been set, it can safely
    ///     call a related method via CopyConnection. After this method returns, the state of the object
    ///     will be set as required, and any private methods that need to be invoked via this class handled
    ///     via the dispatching mechanism.</p>
    /// </summary>
    internal class TemplateDictionaryMethodTree : IDisposable
    {
        #region Private Data

        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("StateApplier", SourceLevels.Information,
                                    !(PRIRORA.UtilsLib.Platform.ProcessUtil.IsInDesignMode));

        private Dispatcher stateDispatcher;
        private bool isDisposed;

        private readonly Dictionary<Type, QueueAttributeMethodTree> stateCollection;

        private Action<object, object> setStateDelegate;
        private ConfigMethodTree setStateMethod;
        

        #endregion Private Data

        #region Constructor

        /// <summary>Constructor</summary>
        /// <param name="setStateMethod">The method to invoke when the state needs to be applied</param>
        /// <param name="dictCapacity">Initial capacity of the internal dictionary tracking state objects</param>
        public TemplateDictionaryMethodTree(ConfigMethodTree setStateMethod, int dictCapacity = 2)
        {
            this.setStateMethod = setStateMethod;
            stateCollection = new Dictionary<Type, QueueAttributeMethodTree>(dictCapacity);
            // The method-group delegate is created once and reused for every BeginInvoke.
            setStateDelegate = SetStateToMethod;

            // Application.Current must exist when this is constructed, so instances belong to a
            // running WPF application; OrderToolbar can swap the dispatcher later.
            stateDispatcher = Application.Current.Dispatcher;
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>Dispatcher wrapper</summary>
        public Dispatcher DisconnectBitmap
        {
            get
            {
                return stateDispatcher;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>Replace the dispatcher used to apply state changes</summary>
        /// <param name="dispatcher">The new dispatcher</param>
        public void OrderToolbar(Dispatcher dispatcher)
        {
            // Calls already queued on the previous dispatcher still run there, and later
            // CheckAccess calls test against the new one.
            stateDispatcher = dispatcher;
        }

        /// <summary>
        /// Dispatch a set-state operation on to the dispatcher thread. When that asynchronous method
        /// finally executes, it'll make sure it handles the latest state change it needs to handle
        /// </summary>
        /// <typeparam name="T">The type of state parameter</typeparam>
        /// <param name="state">An object, typically a class with a few properties defining the private state</param>
        /// <param name="id">Unique identifier of the related state change request</param>
        /// <param name="lowPriority">Queue the operation with application-idle priority instead of normal priority</param>
        /// <param name="forceDispatch">Dispatch the state even if dispatcher has the method</param>
        /// <returns>True, or false once disposed</returns>
        public bool CopyConnection<T>(T state, int id, bool lowPriority, bool forceDispatch = false)
            where T : class
        {
            Type key = typeof(T);

            // Checking, storing and posting happen under one lock, and the callback removes
            // entries under the same lock, so an entry and its queued callback always agree on the
            // id.
            lock (stateCollection)
            {
                if (setStateMethod == null)
                    return false;

                if (!forceDispatch)
                {
                    // When already on the dispatcher thread the state is applied at once and
                    // nothing is stored, and any entry still pending for this type is dropped
                    // so its callback finds nothing to apply.
                    if (DisconnectBitmap.CheckAccess())
                    {
                        stateCollection.Remove(key);

                        // We're on the right thread, so effect the state change synchronously
                        setStateMethod(key, id, state);
                        return true;
                    }
                }

                // A dispatch is posted only when no entry is pending for this type or the pending
                // entry carries a different id. Repeating the same id while one is pending just
                // overwrites the stored state, so the one queued callback applies the newest state
                // instead of posting a duplicate.
                bool newId = !stateCollection.ContainsKey(key) || ((stateCollection[key].Id != id));

                // Update the latest state assigned to the specified state object type
                stateCollection[key] = new QueueAttributeMethodTree(id, state);

                if (newId)
                {
                    // ApplicationIdle runs the callback only once the dispatcher has no
                    // higher-priority work left, so low-priority requests may wait a long time.
                    DispatcherPriority priority = lowPriority ? DispatcherPriority.ApplicationIdle : DispatcherPriority.Normal;

                    // Sent an asynchronous message to the dispatcher to apply state as required
                    stateDispatcher.BeginInvoke(setStateDelegate, priority, key, id);
                }
            }

            return true;
        }

        /// <summary>
        /// Callback function for BeginInvoke. Only invokes the SetState delegate if the specified
        /// state is still expected by the dispatcher. If an later request has been responded to
        /// event-driven, we don't do anything.
        /// </summary>
        /// <param name="s1">State object Type</param>
        /// <param name="param2">Request-ID, uniquely identifying the request</param>
        private void SetStateToMethod(object s1, object param2)
        {
            try
            {
                Type key = s1 as Type;
                // BeginInvoke passes the boxed int back as object; a non-int yields null and the
                // callback then does nothing.
                int? value = param2 as int?;

                lock (stateCollection)
                {
                    QueueAttributeMethodTree queueMethodTree;
                    // The callback acts only if the stored entry still has the id it was posted
                    // with. If the entry was already applied and removed, or a request with a
                    // newer id replaced it (and posted its own callback), this stale callback does
                    // nothing.
                    if (stateCollection.TryGetValue(key, out queueMethodTree) && value.HasValue &&
                        queueMethodTree != null && value.Value == queueMethodTree.Id)
                    {
                        // The entry is removed before the state method runs, so a CopyConnection
                        // call made from inside that method sees no pending entry and posts a
                        // fresh dispatch rather than being absorbed into the entry being applied.
                        stateCollection.Remove(key);

                        setStateMethod(key, queueMethodTree.Id, queueMethodTree.State);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                   String.Format("DispatcherCallback: Encountered exception {0}", e));

                // The error is always traced; it is rethrown only when unhandled exceptions are
                // set to end the process, otherwise the dispatcher loop carries on.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// IDisposable.Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region IDisposable Private Members

        /// <summary>
        /// Private Dispose method
        /// </summary>
        /// <param name="isExplicitlyDisposing">Whether explicitly disposing (as opposed from finalization)</param>
        private void Dispose(bool isExplicitlyDisposing)
        {
            // There is no finalizer and nothing unmanaged is held, so only the explicit path does
            // any work.
            if (isExplicitlyDisposing)
            {
                if (!isDisposed)
                {
                    // The lock keeps the delegates from being cleared while a callback is applying
                    // state. Callbacks already posted still run afterwards, but find the
                    // dictionary empty and do nothing.
                    lock (stateCollection)
                    {
                        setStateDelegate = null;
                        setStateMethod = null;
                        stateCollection.Clear();
                    }
                    isDisposed = true;
                }
            }
        }
        #endregion IDisposable Private Members

        #region Delegates

        /// <summary>Method applying a state object</summary>
        /// <param name="stateType">The type of the state object</param>
        /// <param name="id">Unique identifier of the state change request</param>
        /// <param name="state">The state object</param>
        public delegate void ConfigMethodTree(Type stateType, int id, object state);

        #endregion Delegates

        #region Private Types

        /// <summary>
        /// Inner class used for queuing requests
        /// </summary>
        private class QueueAttributeMethodTree
        {
            /// <summary>
            /// Unique request identifier/number
            /// </summary>
            private readonly int updateId;

            /// <summary>
            /// The queued state request
            /// </summary>
            private readonly Object stateString;

            /// <summary>Constructor</summary>
            /// <param name="id">Unique identifier</param>
            /// <param name="state">State request</param>
            public QueueAttributeMethodTree(int id, Object state)
            {
                updateId = id;
                stateString = state;
            }

            /// <summary>Return unique identifier</summary>
            public int Id
            {
                get
                {
                    return updateId;
                }
            }

            /// <summary>Return state request</summary>
            public object State
            {
                get
                {
                    return stateString;
                }
            }
        }
        #endregion Private Types
    }
}
