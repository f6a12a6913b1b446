/*
 * Coalesces state updates per state type and delivers them to a single handler on the WPF
 * application dispatcher thread. CheckSelection calls the handler at once when already on that
 * thread; otherwise it stores the latest state for the type in a locked dictionary and posts
 * DispatcherCallback with BeginInvoke. The callback delivers the stored entry only if its id still
 * matches the posted id, so superseded posts do nothing. Dispose clears the handler and pending
 * entries under the same lock, after which CheckSelection returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Threading;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace UIFramework
{ 
    internal class ImageDictionaryConditionInfo : IDisposable
    {
        private bool disposed;
        /// <summary>
        /// Keyed by typeof(TState), so it holds at most one pending entry per state type; it is
        /// also the lock object guarding the handler and this map.
        /// </summary>
        private readonly Dictionary<Type, PendingState> pendingStates;
        /// <summary>
        /// Created once in the constructor so every post reuses the same delegate instance.
        /// </summary>
        private Action<object, object> dispatcherCallback;
        private IconProviderConditionInfo stateCallback;
        public delegate void IconProviderConditionInfo(Type stateType, int id, Object state);

        /// <summary>
        /// Read during type initialization, so an Application must exist before this class is first
        /// used.
        /// </summary>
        private static readonly Dispatcher dispatcher = Application.Current.Dispatcher;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("StateApplier");

        public static Dispatcher NavigateLine
        {
            get
            {
                PriroraAssert.Assert(dispatcher != null, "Asked for dispatcher but it was null.");
                return dispatcher;
            }
        }

        public ImageDictionaryConditionInfo(IconProviderConditionInfo callback, int capacity = 2)
        {
            PriroraAssert.Assert(callback != null);
            stateCallback = callback;
            pendingStates = new Dictionary<Type, PendingState>(capacity);
            dispatcherCallback = DispatcherCallback;
        }

        public bool CheckSelection<TState>(TState state, int id,
            bool alwaysQueue = false) where TState : class
        {
            PriroraAssert.Assert(state != null);

            Type stateType = typeof(TState);

            lock (pendingStates)
            {
                if (stateCallback == null)
                {
                    return false;
                }

                // On the UI thread the handler runs at once under the lock, and any pending entry
                // for this type is dropped.
                if (!alwaysQueue && NavigateLine.CheckAccess())
                {
                    pendingStates.Remove(stateType);
                    stateCallback(stateType, id, state);
                    return true;
                }

                // Example: with id 5 pending for a type, another call with id 5 just replaces the
                // state and the earlier post will deliver it; a call with id 6 replaces and posts
                // again, and the id 5 post then finds 6 and skips.
                bool needsDispatch = !pendingStates.ContainsKey(stateType) || !(pendingStates[stateType].Id == id);
                pendingStates[stateType] = new PendingState(id, state);

                if (needsDispatch)
                {
                    // The arguments travel as objects, which is why DispatcherCallback takes
                    // object parameters and converts them back.
                    dispatcher.BeginInvoke(dispatcherCallback, DispatcherPriority.Normal, stateType, id);
                }
            }

            return true;
        }

        private void DispatcherCallback(object stateTypeArg, object idArg)
        {
            PriroraAssert.Assert(NavigateLine.CheckAccess(), "This method should only be called directly from the Dispatcher");
            PriroraAssert.Assert(stateTypeArg != null && idArg != null, "Called back with null arg(s)");

            try
            {
                Type stateType = stateTypeArg as Type;
                PriroraAssert.Assert(stateType != null, "State argument expected to be of type " + typeof(Type));

                // The boxed id is unboxed with as, so a non-int argument gives null instead of
                // throwing.
                int? id = idArg as int?;
                PriroraAssert.Assert(id.HasValue, "ID argument expected to be of type " + typeof(int));

                lock (pendingStates)
                {
                    PendingState entry;
                    // Only the post whose id matches the stored entry delivers it, and removing
                    // the entry means it is delivered once.
                    if (pendingStates.TryGetValue(stateType, out entry) && id.HasValue && entry != null &&
                        id.Value == entry.Id)
                    {
                        pendingStates.Remove(stateType);
                        if (stateCallback != null)
                        {
                            // The handler runs while the lock is held, as in the immediate path of
                            // CheckSelection.
                            stateCallback(stateType, entry.Id, entry.State);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, $"DispatcherCallback: Encountered exception {ex}");

                // The error is rethrown only when the process is set to terminate on unhandled
                // exceptions; otherwise it is only traced.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls no-ops; posts already queued then find no entry
        /// and do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                lock (pendingStates)
                {
                    dispatcherCallback = null;
                    stateCallback = null;
                    pendingStates.Clear();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Pairs the id and the state captured when the update was queued; both are set only in the
        /// constructor.
        /// </summary>
        private class PendingState
        {
            private int id;
            private object state;
            public PendingState(int id, Object state)
            {
                Id = id;
                State = state;
            }

            public int Id
            {
                get
                {
                    return id;
                }
                private set
                {
                    id = value;
                }

            }

            public object State
            {
                get
                {
                    return state;
                }
                private set
                {
                    state = value;
                }
            }
            
        }
    }
}
