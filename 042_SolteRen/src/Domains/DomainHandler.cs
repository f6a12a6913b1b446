using System;
using System.Diagnostics;
using static SolteRen.Module1;


namespace SolteRen.Domains
{
    /// <summary>
    /// Defines support for managing a native domain handler, tracking its state and reporting
    /// changes of domain data
    /// </summary>
    public abstract class DomainHandler : IDisposable
    {
        /// <summary>
        /// Shared by every handler, keyed by native handle, so a native callback can be routed to
        /// its managed instance.
        /// </summary>
        internal static Instances Instances = new Instances(IntPtrEqualityComparer.Instance);

        #region Manual Memory Management Methods
        private unsafe void ReleaseDomainHandler()
        {
            // The state is refreshed from native code first, so the stop or disconnect below
            // matches the current state and any change is reported through HandleStateChanged
            // before release.
            DomainHandlerState state = CheckForStateChanged();
            switch (state)
            {
                // A discovering handler must stop discovery; connecting or connected ones
                // disconnect instead. Other states need no native call.
                case DomainHandlerState.Discovering:
                    dante_domain_handler_stop_discovery(
                        (dante_domain_handler*)m_id.ToPointer());
                    break;

                case DomainHandlerState.Connecting:
                case DomainHandlerState.Connected:
                    dante_domain_handler_disconnect(
                        (dante_domain_handler*)m_id.ToPointer());
                    break;
            }

            // Deregistered last so native work started above can still find this instance while it
            // winds down.
            Instances.Deregister(m_id);
        }

        #endregion
        #region Manual Memory Management
        protected virtual void Dispose(bool disposing)
        {
            // Native shutdown runs only on an explicit Dispose; no finalizer calls it, so an
            // undisposed handler is never stopped.
            if (disposing)
            {
                // get rid of managed resources
                ReleaseDomainHandler();
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="DomainHandler"/> instance
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            // Suppressing finalization is harmless here even though this class declares no
            // finalizer; a subclass that adds one is covered.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the state of the last known <see cref="DomainHandlerState"/>
        /// </summary>
        protected DomainHandlerState LastKnownState
        {
            get
            {
                return m_lastKnownState;
            }
        }

        #endregion

        #region Protected Interfaces
        /// <summary>
        /// Hook to handle callback invocation
        /// </summary>
        /// <param name="oldState">State prior to event</param>
        /// <param name="newState">State after event</param>
        protected virtual void HandleStateChanged(DomainHandlerState oldState, DomainHandlerState newState)
        {
            // If SetTrace was never called, s_traceSource is null and this hook traces nothing.
            s_traceSource?.TraceEvent(TraceEventType.Information, 0, "State changed from {0} to {1}",
                oldState, newState);
        }

        /// <summary>
        /// Hook to handle callback invocation
        /// </summary>
        protected virtual void HandleDomainDataChanged()
        {
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Domain data changed");
        }

        /// <summary>
        /// Sets the trace facility
        /// </summary>
        protected static void SetTrace(TraceSource traceSource)
        {
            // Static, so one trace source is shared by every handler instance.
            s_traceSource = traceSource;
        }
        #endregion

        #region Infrastructure
        internal static TraceSource Trace
        {
            get
            {
                return s_traceSource;
            }
        }

        internal unsafe dante_domain_handler*
        DanteDomainHandler
        {
            get
            {
                return (dante_domain_handler*)m_id.ToPointer();
            }
        }

        private unsafe DomainHandlerState CheckForStateChanged()
        {
            DomainHandlerState newState =
            (DomainHandlerState)dante_domain_handler_get_state(
                    (dante_domain_handler*)m_id.ToPointer());
            // The hook fires only on an actual change, so repeated polls of an unchanged state
            // produce no callbacks.
            if (m_lastKnownState != newState)
            {
                DomainHandlerState oldState = m_lastKnownState;
                // Updated before the hook runs, so an override reading LastKnownState already sees
                // the new state.
                m_lastKnownState = newState;
                HandleStateChanged(oldState, newState);
            }
            return newState;
        }
        #endregion

        #region Data
        private static TraceSource s_traceSource;
        private IntPtr m_id;
        private DomainHandlerState m_lastKnownState;
        #endregion
    }
}
