/*
 * Wraps one native Dante CMM client handle in a managed object and exposes its connection state,
 * system info, interface lists and configuration requests through Module1 calls. The constructor
 * creates and initialises the native client and registers it in the static Instances registry
 * under its pointer; ReleaseClient later disconnects it, removes it from the registry and deletes
 * it. Reads of ConnectionState and the native event callback both pass through
 * CheckForConnectionStateChanged, which compares the new state with the last one seen and then
 * raises the virtual HandleConnectionStateChanged. Native interfaces are turned into
 * ManagerInterface objects, each matched to an operating-system adapter by MAC address.
 * ConfigureInterfaces fills the client's temporary config and submits it as the new system config.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using msclr.interop;
using System.Diagnostics;
using System.Text;

namespace SolteRen.ConMon
{
    /// <summary>
    /// Non-insance type wrapper class around Dante CMM Client (marshalling and simplification layer)
    /// </summary>
    public partial class ManagerClient : IDisposable
    {
        /// <summary>
        /// Provides access to the TraceSource utilized
        /// </summary>
        internal static TraceSource Trace
        {
            // Every instance logs through this one static source. SetTrace must run before any
            // member that traces, because s_traceSource starts null and TraceEvent is called on it
            // directly.
            get { return s_traceSource; }
        }

        /// <summary>
        /// Provides an external setter for the trace source.
        /// </summary>
        /// <param name="traceSource">The trace source to be used</param>
        protected static void SetTrace(TraceSource traceSource)
        {
            // Replaces the source for all instances, including those already constructed.
            s_traceSource = traceSource;
        }

        /// <summary>
        /// Creates a client of the Dante CMM for the named process; it connects when asked to.
        /// </summary>
        protected unsafe ManagerClient(DapiEnvironment dapiEnvironment, string processName)
        {
            m_processName = processName;
            // The context owns the converted copy of the process name, so m_processNameChars stays
            // valid only until ReleaseClient disposes the context, which happens after the native
            // client is terminated and deleted.
            m_marshalContext = new marshal_context();
            m_processNameChars = m_marshalContext.marshal_as(processName);

            cmm_client* instance = Module1.cmm_client_new_dapi(dapiEnvironment.Dapi);
            // The native pointer, held as an IntPtr, is this object's identity: it is the registry
            // key and the handle that every later native call converts back.
            m_id = new IntPtr(instance);
            // Registration happens before init and does not depend on its result, so a client
            // whose init fails is still in the registry until ReleaseClient deregisters it.
            Instances.Register(m_id, this);

            uint retc = Module1.cmm_client_init(instance, m_processNameChars);
            // A failed init is only traced and nothing is thrown, so the caller receives an object
            // whose later native calls run against a client that did not initialise.
            if (retc != 0)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to initialise CMM Client: {0}", new object[] { Module1.ResultToString((Result)(int)retc) });
            }
        }

        /// <summary>
        /// The current connection state of the ManagerClient.
        /// </summary>
        unsafe protected ConMonManagerClientConnectionState ConnectionState
        {
            get
            {
                // Reading this property has a side effect: if the native state differs from the
                // last one seen, HandleConnectionStateChanged runs on the calling thread before
                // the value is returned.
                ConMonManagerClientConnectionState currentState = (ConMonManagerClientConnectionState)Module1.cmm_client_get_connection_state((cmm_client *)m_id.ToPointer());
                CheckForConnectionStateChanged(currentState);
                return currentState;
            }
        }

        /// <summary>
        /// True if the client is currently connected.
        /// </summary>
        protected bool IsConnected
        {
            // Goes through ConnectionState, so this check can also raise the change notification.
            get { return ConnectionState == ConMonManagerClientConnectionState.Connected; }
        }


        /// <summary>
        /// The maximum number of Dante networks supported by the dante card.
        /// When the ManagerClient is not connected this will be 0.
        /// </summary>
        unsafe protected ushort MaxDanteNetworks
        {
            get
            {
                if (ConnectionState != ConMonManagerClientConnectionState.Connected)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to get max dante networks when disconnected");
                    // Zero stands both for "not connected" and for "no system info", so callers
                    // cannot tell those cases from a real count.
                    return 0;
                }
                cmm_info* systemInfo = Module1.cmm_client_get_system_info((cmm_client*)m_id.ToPointer());
                if (systemInfo == (void*)null)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} - info null", new object[] { "SolteRen::ConMon::ManagerClient::MaxDanteNetworks::get" });
                    return 0;
                }

                return Module1.cmm_info_max_dante_networks(systemInfo);
            }
        }

        /// <summary>
        /// The current available interfaces
        /// </summary>
        unsafe protected List<ManagerInterface> AvailableInterfaces
        {
            get
            {
                if (ConnectionState != ConMonManagerClientConnectionState.Connected)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to get available interfaces when disconnected");
                    // Null means disconnected or no options. An empty list means connected but
                    // with no interfaces offered.
                    return null;
                }
                cmm_options* systemOptions = Module1.cmm_client_get_system_options((cmm_client*)m_id.ToPointer());
                if (systemOptions == (void*)null)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} - system options null", new object[] { "SolteRen::ConMon::ManagerClient::AvailableInterfaces::get" });
                    return null;
                }

                // The count is a ushort, so at most 65535 entries are read. Any entry whose native
                // pointer is null is skipped, so the list can be shorter than count.
                ushort count = Module1.cmm_options_num_interfaces(systemOptions);
                List<ManagerInterface> availableInterfaces = new List<ManagerInterface>(count);
                for (int i = 0; i < count; ++i)
                {
                    cmm_interface* obj = Module1.cmm_options_interface_at_index(systemOptions, (ushort)i);
                    ManagerInterface managementInterface = MakeManagerInterface(obj);
                    if (managementInterface != null)
                        availableInterfaces.Add(managementInterface);
                }
                return availableInterfaces;
            }
        }

        /// <summary>
        /// The current configured interfaces
        /// </summary>
        unsafe protected List<ManagerInterface> ConfiguredInterfaces
        {
            get
            {
                if (ConnectionState != ConMonManagerClientConnectionState.Connected)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to get configured interfaces when disconnected");
                    return null;
                }
                cmm_state* systemState = Module1.cmm_client_get_system_state((cmm_client*)m_id.ToPointer());
                if (systemState == (void*)null)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} - system state null", new object[] { "SolteRen::ConMon::ManagerClient::ConfiguredInterfaces::get" });
                    return null;
                }

                // Reads the current config rather than the pending one, so an accepted request
                // that has not yet taken effect is not reflected here.
                cmm_config* systemConfig = Module1.cmm_state_get_current_config(systemState);
                if (systemConfig == (void*)null)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} - system config null", new object[] { "SolteRen::ConMon::ManagerClient::ConfiguredInterfaces::get" });
                    return null;
                }

                ushort count = Module1.cmm_config_num_interfaces(systemConfig);
                List<ManagerInterface> configuredInterfaces = new List<ManagerInterface>(count);
                for (int i = 0; i < count; ++i)
                {
                    cmm_interface* obj = Module1.cmm_config_interface_at_index(systemConfig, (ushort)i);
                    // Only interfaces flagged as configured (value 1) are kept, so a position in
                    // the returned list is a position among configured interfaces.
                    // GetInterfacesSummary reads position 0 as primary and position 1 as
                    // secondary.
                    if (Module1.cmm_interface_is_configured(obj) == 1)
                    {
                        ManagerInterface managementInterface = MakeManagerInterface(obj);
                        if (managementInterface != null)
                            configuredInterfaces.Add(managementInterface);
                    }
                }
                return configuredInterfaces;
            }
        }

        /// <summary>
        /// A summary of the current combination of available interfaces and configured interfaces.
        /// </summary>
        /// <returns>The current interface summary as a string.</returns>
        protected string GetInterfacesSummary([MarshalAs(UnmanagedType.U1)] bool singleLine)
        {
            if (ConnectionState != ConMonManagerClientConnectionState.Connected)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to get interfaces summary when disconnected");
                // Returned without reading either list, so a disconnected client never reaches the
                // per-interface loop.
                return "Not ready";
            }

            List<ManagerInterface> availableInterfaces = AvailableInterfaces;
            if (availableInterfaces == null || availableInterfaces.Count == 0)
            {
                return "No interfaces";
            }

            // May be null if the state or config is missing. The IndexOf guard below then treats
            // every interface as unconfigured.
            List<ManagerInterface> configuredInterfaces = ConfiguredInterfaces;

            StringBuilder summary = new StringBuilder();
            foreach (ManagerInterface iface in availableInterfaces)
            {
                summary.Append('[').Append(iface.ToString());
                // IndexOf uses ManagerInterface equality. For example, with available interfaces
                // A, B and C and configured interfaces B then A, a single-line summary gives "[A
                // [secondary]] [B [primary]] [C] ", where each letter is that interface's
                // ToString.
                int numIndex = configuredInterfaces != null ? configuredInterfaces.IndexOf(iface) : -1;
                // An interface at configured position 2 or beyond gets no tag, as does one that is
                // not configured (-1).
                switch (numIndex)
                {
                    case 0:  summary.Append(" [primary]");   break;
                    case 1:  summary.Append(" [secondary]"); break;
                }
                summary.Append(']');
                // The separator is also appended after the last entry, so the result ends in a
                // space or a line break.
                if (singleLine)
                {
                    summary.Append(' ');
                }
                else
                {
                    summary.AppendLine();
                }
            }

            return summary.ToString();
        }

        /// <summary>
        /// Returns true if there is a current control request being processed by the Dante card.
        /// </summary>
        /// <returns>True if there is a current request.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool HasActiveRequest()
        {
            // Any nonzero native result counts as an active request.
            bool retc = (Module1.cmm_client_has_active_request((cmm_client *)m_id.ToPointer()) != 0);
            return retc;
        }

        /// <summary>
        /// Cancels any outstanding request to set the Dante card configuration.
        /// </summary>
        /// <returns>True if the request was successfully cancelled or there was no request to cancel.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe protected bool CancelActiveRequest()
        {
            cmm_client *instance = (cmm_client *)m_id.ToPointer();
            // When nothing is pending, the cancel call is skipped and the result is true.
            if (Module1.cmm_client_has_active_request(instance) != 0)
            {
                s_traceSource.TraceEvent(TraceEventType.Information, 0, "Cancelling request to set Dante CMM system config.");
                uint retc = Module1.cmm_client_cancel_active_request(instance);
                if (retc != 0)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to cancel request to set system config: {0}", new object[] { Module1.ResultToString((Result)(int)retc) });
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Process CMM events.
        /// </summary>
        /// <param name="eventInfo">CMM event information.</param>
        internal unsafe void ProcessEventCallback(cmm_client_event_info_t* eventInfo)
        {
            // The first int of the event info is read as flags. Mask 2 triggers the
            // connection-state comparison and mask 8 the options handling, and both can be set in
            // one event.
            bool connectionStateChanged = ((int)(*(int*)eventInfo & 2) != 0);
            if (connectionStateChanged)
            {
                // Reads the native state directly. The ConnectionState read below queries it
                // again, and that second read can raise another change notification if the state
                // moved in between.
                ConMonManagerClientConnectionState currentState = (ConMonManagerClientConnectionState)Module1.cmm_client_get_connection_state((cmm_client *)m_id.ToPointer());
                CheckForConnectionStateChanged(currentState);
            }
            // An options change is ignored unless the client is connected at this moment.
            if (ConnectionState == ConMonManagerClientConnectionState.Connected) {
                if (((int)(*(int*)eventInfo & 8) != 0)) {
                    HandleOptionsChanged();
                }
            }
        }

        /// <summary>
        /// Connects to the Dante CMM
        /// </summary>
        /// <returns>True if the request to connect was successfully submitted.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe protected bool ClientConnect()
        {
            s_traceSource.TraceEvent(TraceEventType.Information, 0, "Connecting client.");
            // Success only means the request was submitted. The connected state appears later
            // through ProcessEventCallback or a ConnectionState read.
            uint retc = Module1.cmm_client_connect((cmm_client *)m_id.ToPointer());
            if (retc != 0)
            {
                string resultStr = Module1.ResultToString((Result)(int)retc);
                s_traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Error connecting CMM Client: {0}", resultStr));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disconnects from the Dante CMM
        /// </summary>
        unsafe protected void ClientDisconnect()
        {
            s_traceSource.TraceEvent(TraceEventType.Information, 0, "Disconnecting client.");
            // The native result is not checked, and no state change is raised here; that happens
            // on the next state read or event.
            Module1.cmm_client_disconnect((cmm_client *)m_id.ToPointer());
        }

        /// <summary>
        /// Handles reporting of connection events in the base ManagerClient object.
        /// The default behaviour is only to trace the event.
        /// </summary>
        protected virtual void HandleConnectionStateChanged(ConMonManagerClientConnectionState oldState, ConMonManagerClientConnectionState newState)
        {
            // Overrides replace this trace. The base call comes after m_lastKnownConnectionState
            // has already been updated.
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Connection state is now {0}.", new object[] { newState });
        }

        /// <summary>
        /// Performs the same conversion of m_id to the native pointer that the other members write
        /// inline.
        /// </summary>
        private unsafe cmm_client* ConMonManagerClient
        {
            get
            {
                return (cmm_client*)m_id.ToPointer();
            }
        }

        private unsafe void CheckForConnectionStateChanged(ConMonManagerClientConnectionState currentState)
        {
            // m_lastKnownConnectionState starts at the enum's default value, so the first read of
            // any other state raises a notification.
            ConMonManagerClientConnectionState oldState = m_lastKnownConnectionState;
            if (oldState != currentState)
            {
                // The state is stored before the handler runs, so a handler that reads
                // ConnectionState again sees no change and does not call itself again.
                m_lastKnownConnectionState = currentState;
                HandleConnectionStateChanged(oldState, currentState);
            }
        }

        /// <summary>
        /// The version of the conmon manager, or Version.Null when no system info is available.
        /// </summary>
        unsafe protected Version ManagerVersion
        {
            get
            {
                // No connection check is made here; a missing info block yields Version.Null
                // instead of tracing.
                cmm_info* systemInfo = Module1.cmm_client_get_system_info((cmm_client*)m_id.ToPointer());
                if (systemInfo == null)
                {
                    return Version.Null;
                }
                dante_version version;
                // The native call fills the stack-allocated struct, which is then copied into a
                // managed Version.
                Module1.cmm_info_get_version(systemInfo, &version);
                return new Version(version);
            }
        }

        /// <summary>
        /// Wraps a native interface, indexed as the system indexes the network adapter with its MAC
        /// address; null for a null interface.
        /// </summary>
        private unsafe ManagerInterface MakeManagerInterface(cmm_interface* networkInterface)
        {
            if (networkInterface == null)
            {
                // Callers skip a null result, so a null native interface never enters their lists.
                return null;
            }

            char* name = Module1.cmm_interface_get_name(networkInterface);
            byte* macAddress = Module1.cmm_interface_get_mac_address(networkInterface);
            // Stays InvalidIndex when the native MAC pointer is null or when no adapter both
            // matches the MAC and supports IPv4.
            int index = ManagerInterface.InvalidIndex;
            if (macAddress != null)
            {
                byte[] macBytes = new byte[NetworkInterfaceStatus.MacAddressSize];
                // Copies exactly MacAddressSize bytes from the native pointer into a managed array
                // so it can be compared with adapter addresses.
                Marshal.Copy((IntPtr)macAddress, macBytes, 0, macBytes.Length);
                var physicalAddress = new System.Net.NetworkInformation.PhysicalAddress(macBytes);
                foreach (var adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    // The first adapter whose physical address equals the MAC and supports IPv4
                    // supplies the index; any later matches are ignored.
                    if (adapter.GetPhysicalAddress().Equals(physicalAddress) && adapter.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4))
                    {
                        index = adapter.GetIPProperties().GetIPv4Properties().Index;
                        break;
                    }
                }
            }
            // The raw native MAC pointer is passed on as well, and a null name becomes an empty
            // string.
            return new ManagerInterface(name != null ? new string(name) : string.Empty, index, macAddress);
        }

        /// <summary>
        /// Asks the Dante CMM to use the named interfaces, in network order (primary first); a
        /// name it does not offer leaves that network without an interface.
        /// </summary>
        /// <returns>True if the request to configure was accepted.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool ConfigureInterfaces(string[] interfaceNames)
        {
            cmm_client* instance = (cmm_client*)m_id.ToPointer();
            cmm_options* systemOptions = Module1.cmm_client_get_system_options(instance);
            cmm_config* config = Module1.cmm_client_get_temp_config(instance);
            // Missing options or temp config are both reported as "disconnected", and nothing is
            // changed in that case.
            if (systemOptions == null || config == null)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to configure interfaces when disconnected");
                return false;
            }

            // Clears the temp config so that it holds only the interfaces listed in this call.
            Module1.cmm_config_reset(config);
            // Each add appends, so array order becomes network order. For example, {"eth0", null}
            // makes eth0 primary and leaves the secondary network without an interface, while an
            // empty array submits a config with no interfaces.
            foreach (string interfaceName in interfaceNames)
            {
                cmm_interface* networkInterface = null;
                if (interfaceName != null)
                {
                    // Pins the string so the native lookup can read its characters; the pointer is
                    // valid only inside this block, which is why the lookup is done here.
                    fixed (char* name = interfaceName)
                    {
                        networkInterface = Module1.cmm_options_interface_with_name(systemOptions, name);
                    }
                }

                // A name the options do not contain also ends up as a null interface, exactly like
                // a null entry.
                uint added = networkInterface != null
                    ? Module1.cmm_config_add_interface(config, systemOptions, Module1.cmm_interface_get_mac_address(networkInterface))
                    : Module1.cmm_config_add_null_interface(config);
                // Returns before submitting, so the system config is left unchanged and the partly
                // filled temp config is not sent.
                if (added != 0)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to add interface {0}: {1}", new object[] { interfaceName, Module1.ResultToString((Result)(int)added) });
                    return false;
                }
            }

            // The temporary config is submitted as the new system config. Acceptance here does not
            // mean it has taken effect; HasPendingConfigurationChange reports that.
            uint retc = Module1.cmm_client_set_system_config(instance, (cmm_system_config_t*)config);
            if (retc != 0)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to set system config: {0}", new object[] { Module1.ResultToString((Result)(int)retc) });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true while a configuration set on the Dante card has not yet taken effect.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool HasPendingConfigurationChange()
        {
            cmm_state* systemState = Module1.cmm_client_get_system_state((cmm_client*)m_id.ToPointer());
            // A null state counts as "no pending change".
            return systemState != null && Module1.cmm_state_get_pending_config(systemState) != null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool SystemOptionsValid()
        {
            // A non-null options block is the readiness signal used by HandleOptionsChanged.
            return Module1.cmm_client_get_system_options((cmm_client*)m_id.ToPointer()) != null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool SystemStateValid()
        {
            // A non-null state block is the second readiness signal used by HandleOptionsChanged.
            return Module1.cmm_client_get_system_state((cmm_client*)m_id.ToPointer()) != null;
        }

        unsafe private void HandleOptionsChanged()
        {
            // Only traces. Execution continues, and the check below then takes the "not ready"
            // branch because SystemOptionsValid is false.
            if (Module1.cmm_client_get_system_options((cmm_client*)m_id.ToPointer()) == null)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "System options null");
            }
            // All three checks must pass before building the summary, which itself reads state and
            // both interface lists.
            if (IsConnected && SystemOptionsValid() && SystemStateValid())
            {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Options changed; interfaces now: {0}.", new object[] { GetInterfacesSummary(true) });
            }
            else
            {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Options changed but Client not ready.");
            }
        }

        private void HandleStateChanged()
        {
            
        }

        private void HandleProcessChanged()
        {
            
        }

        private void HandleRequestCompleted()
        {
            
        }

        private unsafe void ReleaseClient()
        {
            cmm_client* instance = (cmm_client*)m_id.ToPointer();
            // The ConnectionState read can raise HandleConnectionStateChanged during release, and
            // the disconnect runs only when the client is currently connected.
            if (ConnectionState == ConMonManagerClientConnectionState.Connected)
            {
                ClientDisconnect();
            }
            // The order matters: the client is deregistered before the native handle is terminated
            // and deleted, and the marshal context, which owns the process name passed to init, is
            // disposed last.
            Instances.Deregister(m_id);
            Module1.cmm_client_terminate(instance);
            Module1.cmm_client_delete(instance);
            m_marshalContext?.Dispose();
            m_marshalContext = null;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The native client is released only on the disposing path, and only once; a call with
            // false does nothing.
            if (disposing && !m_disposed)
            {
                // The flag is set before ReleaseClient, so a second Dispose call, even one made
                // during release, returns at once.
                m_disposed = true;
                ReleaseClient();
            }
        }

        /// <summary>
        /// Provides a description of the ManagerClient.
        /// </summary>
        /// <returns>ManagerClient description</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The managed state enum is cast to the native enum so the native code can name it.
            // This read can also raise a connection-change notification.
            string status = Module1.ConnectionStateToString((cmm_connection_state_t)ConnectionState);
            Version dantePluginVersion = ManagerVersion;
            sb.Append("Dante CMM Client \"").Append(m_processName).Append("\" [").Append(status).AppendLine("]");
            // When the client is disconnected, MaxDanteNetworks traces an error and contributes 0,
            // and the summary below reads "Not ready".
            sb.Append("Manager v").Append(dantePluginVersion).Append(", max networks: ").Append(MaxDanteNetworks).AppendLine();
            sb.Append(GetInterfacesSummary(false));
            return sb.ToString();
        }

        /// <summary>
        /// Dispose the ManagerClient
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime that no finalizer work remains for this object once it has been
            // disposed.
            GC.SuppressFinalize(this);
        }

        #region Fields

        /// <summary>
        /// Instance registry.
        /// </summary>
        internal static IntPtrDictionary Instances = new IntPtrDictionary(IntPtrEqualityComparer.Instance);
       
        private static TraceSource s_traceSource;
        private string m_processName;
        private marshal_context m_marshalContext;
        private unsafe sbyte* m_processNameChars;
        /// <summary>
        /// Valid from the constructor until ReleaseClient deletes the native client; every native
        /// call in this class converts it back into the client pointer.
        /// </summary>
        private IntPtr m_id;
        /// <summary>
        /// Holds the state reported by the last HandleConnectionStateChanged call, and is compared
        /// with every fresh read.
        /// </summary>
        private ConMonManagerClientConnectionState m_lastKnownConnectionState;
        private volatile bool m_running;
        private volatile bool m_aborted;
        /// <summary>
        /// Set once on the disposing path, so ReleaseClient runs at most one time.
        /// </summary>
        private bool m_disposed;

        #endregion
    }
}
