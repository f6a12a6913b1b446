using System;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using static SolteRen.Utils;

namespace SolteRen.Domains
{
    public abstract class DomainHandler : IDisposable
    {

        protected static void SetTrace(System.Diagnostics.TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }
        internal static TraceSource Trace
        {
            get
            {
                return s_traceSource;
            }
        }

        /// <summary>
        /// Updated only by CheckForStateChanged.
        /// </summary>
        protected DomainHandlerState LastKnownState
        {
            get { return m_lastKnownState; }
        }

        /// <summary>
        /// Takes the environment's native domain handler and registers this object for its events.
        /// </summary>
        protected unsafe DomainHandler(DapiEnvironment dapiEnvironment)
        {
            m_id = new IntPtr(Module1.dapi_get_domain_handler(dapiEnvironment.Dapi));
            Instances.Register(m_id, this);
            Module1.dante_domain_handler_set_event_callback(DanteDomainHandler, Module1.OnDomainHandlerEvent);
        }

        /// <summary>
        /// Starts looking for a Dante Domain Manager; the state change follows as an event.
        /// </summary>
        protected unsafe void StartDiscovery(DomainHandlerRequest request)
        {
            uint discoveryId = 0;
            uint result = Module1.dante_domain_handler_start_discovery(DanteDomainHandler, &discoveryId);
            request.ProcessResponse((Result)result);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Stops looking for a Dante Domain Manager; the state change follows as an event.
        /// </summary>
        protected unsafe void StopDiscovery(DomainHandlerRequest request)
        {
            uint result = Module1.dante_domain_handler_stop_discovery(DanteDomainHandler);
            request.ProcessResponse((Result)result);
            GC.KeepAlive(this);
        }

        #region Handler Methods that clients should override.
        ///<summary>
        /// Notification from underlying Dante Domain Handler API that the State  of the DhInstance has changed.
        ///</summary>
        protected virtual void HandleStateChanged(DomainHandlerState oldState, DomainHandlerState newState)
        {
            object[] messageArgs = { oldState, newState };
            s_traceSource.TraceEvent(TraceEventType.Information, 0, "State changed from {0} to {1}", messageArgs);
        }

        ///<summary>
        /// Notification from underlying Dante Domain Handler API that the the list of DanteDomainInfo of accessable
        /// domains by the instance has changed.
        ///</summary>
        ///<remarks>
        /// Clients typically access the DanteDomainInfo using the GetDomainDataRequest method.
        ///</remarks>
        protected virtual void HandleDomainDataChanged()
        {
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Domain data changed");
        }
        #endregion

        private void DisposeManaged()
        {
            ReleaseNativeHandler();
        }

    internal unsafe dante_domain_handler* DanteDomainHandler {
      get {
        return (dante_domain_handler*)m_id.ToPointer();
      }
    }

    /// <summary>
    /// Discovery is stopped or the connection is dropped before deregistering, depending on the
    /// state last read from native code. Clearing m_id makes a second call do nothing.
    /// </summary>
    private unsafe void ReleaseNativeHandler() {
      if (m_id != IntPtr.Zero) {
        // This can raise HandleStateChanged during disposal, including from the finalizer path.
        DomainHandlerState state = CheckForStateChanged();
        if (state == DomainHandlerState.Discovering) {
          Module1.dante_domain_handler_stop_discovery(DanteDomainHandler);
        } else if (state == DomainHandlerState.Connecting || state == DomainHandlerState.Connected) {
          Module1.dante_domain_handler_disconnect(DanteDomainHandler);
        }

        // Remove this instance from  global list
        Instances.Deregister(m_id);

        m_id = IntPtr.Zero;
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Notifies overrides only when the native state differs from the last recorded one, and
    /// records the new state before the handler runs.
    /// </summary>
    /// <summary>
    /// Change flags of a domain handler event.
    /// </summary>
    private const uint ErrorChangeFlag = 1;
    private const uint StateChangeFlag = 2;
    private const uint CurrentDomainChangeFlag = 4;
    private const uint AvailableDomainsChangeFlag = 8;

    /// <summary>
    /// Traces an error event, reports a state change, and reports a change to the current or
    /// available domains as domain data changed.
    /// </summary>
    internal unsafe void ProcessEventCallback(ddh_changes* changes) {
      uint changeFlags = Module1.ddh_changes_get_change_flags(changes);
      if ((changeFlags & ErrorChangeFlag) != 0) {
        object[] errorArgs = { Module1.ResultToString((Result)Module1.ddh_changes_get_error_code(changes)) };
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "Domain handler error: {0}", errorArgs);
      }
      if ((changeFlags & StateChangeFlag) != 0) {
        CheckForStateChanged();
      }
      if ((changeFlags & (CurrentDomainChangeFlag | AvailableDomainsChangeFlag)) != 0) {
        HandleDomainDataChanged();
      }
      GC.KeepAlive(this);
    }

    private unsafe DomainHandlerState CheckForStateChanged() {
      DomainHandlerState currentState;
      DomainHandlerState oldState = m_lastKnownState;
      currentState = (DomainHandlerState)Module1.dante_domain_handler_get_state(DanteDomainHandler);
      if (oldState != currentState) {
        m_lastKnownState = currentState;
        HandleStateChanged(oldState, currentState);
      }
      GC.KeepAlive(this);
      return currentState;
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
    {
        // True is the Dispose() path. Both paths end up releasing the native handler.
        if (A_0)
        {
            DisposeManaged();
        }
        else
        {
            ReleaseNativeHandler();
        }
    }

        public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
        private IntPtr m_id;
        private static TraceSource s_traceSource;
        private DomainHandlerState m_lastKnownState;

    internal static DomainHandlerRegistry Instances = new DomainHandlerRegistry(IntPtrEqualityComparer.Instance);
    }
}
