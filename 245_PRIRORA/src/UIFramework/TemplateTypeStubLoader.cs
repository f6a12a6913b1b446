/*
 * Delivers state objects to a callback on the application dispatcher thread and keeps at most one
 * pending update per state type. A call made on that thread runs the callback at once unless
 * asynchronous delivery is forced. Otherwise the latest id and state are stored, and a dispatcher
 * call carrying the type and id is queued. That queued call delivers only if the stored id still
 * matches, so rapid updates for one type collapse into the newest. Dispose clears the callback and
 * pending entries, which turns later loads and queued calls into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace UIFramework
{
    internal class TemplateTypeStubLoader : IDisposable
    {
        public delegate void ControlStackStubLoader(Type stateType, int id, object state);
        /// <summary>
        /// Read once when the type is first used, so an Application must exist by then.
        /// </summary>
        private static readonly Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
        private bool disposed;
        private readonly Dictionary<Type, PendingUpdate> pending;
        private Action<object, object> dispatchCallback;
        private ControlStackStubLoader callback;

        public TemplateTypeStubLoader(ControlStackStubLoader callback, int capacity = 2)
        {
            this.callback = callback;
            pending = new Dictionary<Type, PendingUpdate>(capacity);
            dispatchCallback = DispatchPending;
        }

        public static Dispatcher InsertPane
        {
            get { return dispatcher; }
        }

        public bool LoadControl<T>(T state, int id, bool forceAsync = false)
            where T : class
        {
            var type = typeof(T);
            bool changed;
            lock (pending)
            {
                if (callback == null) return false;
                if (!forceAsync && InsertPane.CheckAccess())
                {
                    // Drops any queued state for this type so an older update cannot arrive after
                    // this direct one.
                    pending.Remove(type);
                    callback(type, id, state);
                    return true;
                }
                // If id 3 is pending, another call with id 3 only swaps the state and reuses the
                // queued call. A call with id 4 queues a new call, and the id 3 call then finds a
                // mismatch and skips.
                changed = !pending.ContainsKey(type) ||
                    pending[type].Id != id;
                pending[type] = new PendingUpdate(id, state);
                if (changed)
                {
                    dispatcher.BeginInvoke(dispatchCallback,
                        DispatcherPriority.Normal, type, id);
                }
            }
            return true;
        }

        private void DispatchPending(object stateType, object id)
        {
            var type = stateType as Type;
            var expectedId = id as int?;
            PendingUpdate update;
            lock (pending)
            {
                // The lock is held during the callback, so no other thread can replace the entry
                // mid-delivery.
                if (pending.TryGetValue(type, out update) &&
                    expectedId != null && update != null && expectedId == update.Id)
                {
                    pending.Remove(type);
                    if (callback != null)
                        callback(type, update.Id, update.State);
                }
            }
        }

        private class PendingUpdate
        {
            private int id;
            private object state;

            public PendingUpdate(int id, object state)
            {
                Id = id;
                State = state;
            }

            public int Id
            {
                get { return id; }
                private set { id = value; }
            }

            public object State
            {
                get { return state; }
                private set { state = value; }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only the first Dispose clears state.
            if (!disposing || disposed) return;
            lock (pending)
            {
                dispatchCallback = null;
                callback = null;
                pending.Clear();
            }
            disposed = true;
        }
    }
}
