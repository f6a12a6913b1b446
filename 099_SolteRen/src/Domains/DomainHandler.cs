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

        /// <summary>
        /// Points the handler at a Dante Domain Manager at a fixed address instead of the one it
        /// discovers.
        /// </summary>
        protected unsafe void SetManualDdm(SetManualDdmRequest request)
        {
            using (var context = new msclr.interop.marshal_context())
            {
                uint result = Module1.dante_domain_handler_set_manual_ddm(DanteDomainHandler, context.marshal_as(request.HostnameOrIpAddress), request.Port);
                request.ProcessResponse((Result)result);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Logs in to the identified Dante Domain Manager; the state change follows as an event.
        /// </summary>
        protected unsafe void InitiateConnection(InitiateConnectionRequest request)
        {
            using (var context = new msclr.interop.marshal_context())
            {
                uint result = Module1.dante_domain_handler_connect(DanteDomainHandler, context.marshal_as(request.Username), context.marshal_as(request.Password));
                request.ProcessResponse((Result)result);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Drops the connection to the Dante Domain Manager; the state change follows as an event.
        /// </summary>
        protected unsafe void Disconnect(DomainHandlerRequest request)
        {
            uint result = Module1.dante_domain_handler_disconnect(DanteDomainHandler);
            request.ProcessResponse((Result)result);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Fills the request with the address of the Dante Domain Manager in use.
        /// </summary>
        protected unsafe void GetAddress(GetAddressRequest request)
        {
            sbyte* host = null;
            ushort port = 0;
            uint result = Module1.dante_domain_handler_get_host(DanteDomainHandler, &host, &port);
            if (result == 0u)
            {
                request.SetHostnameOrIpAddress(host != null ? new string(host) : string.Empty);
                request.PriroraSetPort(port);
            }
            request.ProcessResponse((Result)result);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Fills the request with the domains the handler can see.
        /// </summary>
        protected unsafe void GetDomainData(GetDomainDataRequest request)
        {
            uint count = Module1.dante_domain_handler_num_available_domains(DanteDomainHandler);
            var domains = new System.Collections.Generic.List<DanteDomainInfo>((int)count);
            for (uint i = 0; i < count; ++i)
            {
                domains.Add(new DanteDomainInfo(Module1.dante_domain_handler_available_domain_at_index(DanteDomainHandler, i)));
            }
            request.SetDomainData(domains);
            request.ProcessResponse(Result.AUD_SUCCESS);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Fills the request with the domain the device is in.
        /// </summary>
        protected unsafe void GetCurrentDomainInfo(GetCurrentDomainInfoRequest request)
        {
            request.SetCurrentDomainInfo(new DanteDomainInfo(Module1.dante_domain_handler_get_current_domain(DanteDomainHandler)));
            request.ProcessResponse(Result.AUD_SUCCESS);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Moves the device into the domain named by uuid, or by name when no uuid is given.
        /// </summary>
        protected unsafe void SetCurrentDomain(SetCurrentDomainRequest request)
        {
            uint result;
            if (!request.DomainUuid.Equals(DanteDomainUuid.None))
            {
                dante_domain_uuid uuid;
                request.DomainUuid.ToDapiDanteDomainUuid(&uuid);
                result = Module1.dante_domain_handler_set_current_domain_by_uuid(DanteDomainHandler, uuid);
            }
            else
            {
                using (var context = new msclr.interop.marshal_context())
                {
                    result = Module1.dante_domain_handler_set_current_domain_by_name(DanteDomainHandler, context.marshal_as(request.DomainName));
                }
            }
            request.ProcessResponse((Result)result);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Asks whether the current domain lets the capability be written on the named device.
        /// </summary>
        protected unsafe void QueryWritePermission(QueryWritePermissionRequest request)
        {
            using (var context = new msclr.interop.marshal_context())
            {
                request.SetHasWritePermission(Module1.dante_domain_handler_has_write_permission(DanteDomainHandler, (ushort)request.Capability, context.marshal_as(request.DeviceName)) != 0);
            }
            request.ProcessResponse(Result.AUD_SUCCESS);
            GC.KeepAlive(this);
        }

        #region Handler Methods that clients should override.
        ///<summary>
        /// Notification from underlying Dante Domain Handler API that the State  of the DhInstance has changed.
        ///</summary>
        protected virtual void HandleStateChanged(DomainHandlerState oldState, DomainHandlerState newState)
        {
            object[] messageArgs = { oldState, newState };
            s_traceSource?.TraceEvent(TraceEventType.Information, 0, "State changed from {0} to {1}", messageArgs);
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
