/*
 * Delivers state objects, keyed by their runtime type, to a callback on a dispatcher thread,
 * coalescing repeated updates. ConnectDatabase calls the callback directly when it is already on
 * the dispatcher thread and force is false. Otherwise it stores the latest state for the type and
 * posts CloseBookmark only when no entry exists or the stored id changes. CloseBookmark delivers
 * the pending entry only if its id still matches the posted one. One lock on the dictionary guards
 * the pending map and the callback, and after Dispose every call returns false.
 */
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;

namespace UIFramework
{
    internal class PartitionProviderBookmarkConverter : IDisposable
    {
        private static readonly SeverityTraceSource s_Traces = new SeverityTraceSource("StateApplier", SourceLevels.Information, !PRIRORA.UtilsLib.Platform.ProcessUtil.IsInDesignMode);
       
        private Dispatcher m_dispatcher;
        private bool m_isDisposed;
        private readonly Dictionary<Type, FileStackBookmarkConverter> m_asyncOperationStates;
        private Action<object,object> m_cbConsolidatedState;
        private ConnectionCollectionBookmarkConverter m_callback;

        public PartitionProviderBookmarkConverter(ConnectionCollectionBookmarkConverter callback, int dispatcherCapacity = 2)
        {
            m_callback = callback;
            m_asyncOperationStates = new Dictionary<Type, FileStackBookmarkConverter>(dispatcherCapacity);
            m_cbConsolidatedState = CloseBookmark;
            // This needs a running WPF Application, since the dispatcher is read from
            // Application.Current; ViewServer can replace it later.
            m_dispatcher = Application.Current.Dispatcher;
        }

        public Dispatcher DisconnectPage
        {
            get { return m_dispatcher; }
        }

        public void ViewServer(Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
        }

        public bool ConnectDatabase<T>(T state, int id, bool isImportant, bool force = false)
            where T : class
        {
            var type = typeof (T);

            lock (m_asyncOperationStates)
            {
                if (m_callback == null)
                    return false;

                // On the dispatcher thread the state is delivered synchronously and any pending
                // entry for the type is dropped, so a CloseBookmark already queued for it finds
                // nothing and does nothing.
                if (!force && DisconnectPage.CheckAccess())
                {
                    m_asyncOperationStates.Remove(type);
                    m_callback(type, id, state);
                    return true;
                }

                // Example: two calls with id 5 before the dispatcher runs queue one callback, and
                // the second state replaces the first, so only the newer state is delivered. A
                // later call with id 6 queues another callback, and the one for id 5 then sees id
                // 6 stored and skips.
                bool postToDispatcher = !m_asyncOperationStates.ContainsKey(type) ||
                                        m_asyncOperationStates[type].Id != id;

                m_asyncOperationStates[type] = new FileStackBookmarkConverter(id, state);

                if (postToDispatcher)
                {
                    // isImportant selects ApplicationIdle, which runs after Normal-priority work.
                    m_dispatcher.BeginInvoke(m_cbConsolidatedState,
                        isImportant ? DispatcherPriority.ApplicationIdle : DispatcherPriority.Normal, type, id);
                }
            }

            return true;
        }

        private class FileStackBookmarkConverter
        {
            private readonly int id;
            private readonly object state;

            public FileStackBookmarkConverter(int id, object state)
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

        private void CloseBookmark(object stateType, object id)
        {
            try
            {
                var sType = stateType as Type;
                int? sId = id as int?;
                lock (m_asyncOperationStates)
                {
                    FileStackBookmarkConverter value;
                    // Matching the posted id against the stored one makes stale posts no-ops.
                    // After Dispose the map is empty, so nothing reaches the cleared callback.
                    if (m_asyncOperationStates.TryGetValue(sType, out value) && sId.HasValue && value != null &&
                        sId.Value == value.Id)
                    {
                        m_asyncOperationStates.Remove(sType);
                        m_callback(sType, value.Id, value.State);
                    }
                }
            }
            catch (Exception e)
            {
                s_Traces.TraceEvent(TraceEventType.Error, 0, string.Format("DispatcherCallback: Encountered exception {0}", e));

                // The error is always logged, and it is rethrown only when unhandled exceptions
                // are set to end the process; otherwise it is swallowed.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        

        #endregion

        private void Dispose(bool isDisposing)
        {
            // Cleanup runs once, and only on explicit disposal.
            if (!(isDisposing && !m_isDisposed)) return;

            lock (m_asyncOperationStates)
            {
                m_cbConsolidatedState = null;
                m_callback = null;
                m_asyncOperationStates.Clear();
            }

            m_isDisposed = true;
        }

        public delegate void ConnectionCollectionBookmarkConverter(Type stateType, int id, object state);
    }
}
