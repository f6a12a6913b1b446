/*
 * Wraps a native connection-manager client handle held in m_id, passing it to Module1 functions
 * for every query and removing it from the static Instances registry on release. Reading
 * ConnectionState asks the native client each time and, through CheckForConnectionStateChanged,
 * calls the overridable HandleConnectionStateChanged whenever the state differs from the last one
 * seen, so any getter can raise that notification. Native events reach ProcessEventCallback, which
 * dispatches by flag bits. The interface queries and the summary need a connected client, and
 * otherwise log and return null, zero or fixed text. Disposal disconnects, disposes the marshal
 * context and then terminates and deletes the native client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;

using msclr.interop;

using SolteRen.ConMon;
using static SolteRen.Utils;

using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace SolteRen.ConMon
{
    public partial class ManagerClient : IDisposable
    {
        /// <summary>
        /// These are bit flags tested against the event value in ProcessEventCallback. For example,
        /// an event value of 10 has both bits 2 and 8 set, so it runs the state check and then the
        /// options handling.
        /// </summary>
        private const int ClientEventConnectionStateChanged = 2;
        private const int ClientEventOptionsChanged = 8;

        /// <summary>
        /// This is shared by all instances and is dereferenced without a null check in most
        /// methods, so SetTrace must supply a trace source before those methods run.
        /// </summary>
        private static System.Diagnostics.TraceSource s_traceSource;
        private string m_processName;
        private marshal_context m_marshalContext;
        private unsafe sbyte* m_processNameChars;
        private IntPtr m_id;
        /// <summary>
        /// Holds the last connection state seen; each fresh native read is compared against it to
        /// decide whether HandleConnectionStateChanged fires.
        /// </summary>
        private ConMonManagerClientConnectionState m_lastKnownConnectionState;
        private volatile bool m_running;
        private volatile bool m_aborted;

        protected static void SetTrace(System.Diagnostics.TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }

        /// <summary>
        /// Full cleanup for Dispose(true). It disconnects first, while the native handle is still
        /// valid, and then disposes the marshal context. It releases the native client last,
        /// because the disconnect needs the handle.
        /// </summary>
        private unsafe void DisposeManaged()
        {
            if (((bool)(ConnectionState == ConMonManagerClientConnectionState.Connected)))
            {
                ClientDisconnect();
            }

            var marshalContext = this.m_marshalContext;

            if (marshalContext != null)
            {
                // Cleared before the context is disposed, so the field keeps no pointer after
                // cleanup.
                m_processNameChars = null;
                ((IDisposable)marshalContext).Dispose();
                m_marshalContext = null;
            }

            ReleaseNativeClient();
        }

        ///<summary>
        /// Gets a value that describes the state and content of this ManagerClient.
        ///</summary>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();

            // Casts the managed state to the native enum to get its text; this read can itself
            // fire HandleConnectionStateChanged.
            string stateString = Module1.ConnectionStateToString((cmm_connection_state_t)ConnectionState);
            GC.KeepAlive(this);

            Version versionInfo = GetManagerVersion();

            // The result is a first line with the quoted process name and the state in brackets,
            // then a line with the manager version and the maximum network count. The multi-line
            // interface summary follows, or "Not ready" when disconnected.
            return
                builder.Append("Dante CMM Client \"")
                    .Append(m_processName)
                    .Append("\" [")
                    .Append(stateString)
                    .AppendLine("]")
                    .Append("Manager v")
                    .Append(versionInfo)
                    .Append(", max networks: ")
                    .Append(GetMaxDanteNetworks())
                    .AppendLine()
                    .Append(GetInterfacesSummary(false))
                    .ToString();
        }

    internal static System.Diagnostics.TraceSource Trace
    {
        get
        {
            return s_traceSource;
        }
    }

    /// <summary>
    /// Not cached: every read asks the native client and records the result, so two reads in a row
    /// may differ and either may fire the change handler.
    /// </summary>
    protected unsafe ConMonManagerClientConnectionState ConnectionState {
      get {
        ConMonManagerClientConnectionState ret = (ConMonManagerClientConnectionState)Module1.cmm_client_get_connection_state(ConMonManagerClient);
        CheckForConnectionStateChanged(ret);
        GC.KeepAlive(this);
        return ret;
      }
    }

    protected bool IsConnected {
      [return: MarshalAs(UnmanagedType.U1)]
      get {
        return (bool)(ConnectionState == ConMonManagerClientConnectionState.Connected);
      }
    }

    /// <summary>
    /// Returns 0 both when disconnected and when native system info is missing, so a 0 result can
    /// also mean a failed lookup.
    /// </summary>
    protected unsafe ushort GetMaxDanteNetworks() {
      if (ConnectionState != ConMonManagerClientConnectionState.Connected) {
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to get max dante networks when disconnected");
        return 0;
      }
      cmm_info* info = Module1.cmm_client_get_system_info(ConMonManagerClient);
      if (info == null) {
        object[] infoObjects = new object[] { "SolteRen::ConMon::ManagerClient::GetMaxDanteNetworks" };
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} - info null", infoObjects);
        GC.KeepAlive(this);
        return 0;
      }
          var ret = Module1.cmm_info_max_dante_networks(info);
          GC.KeepAlive(this);
      return ret;
    }

    /// <summary>
    /// Lists interfaces from the system options. It returns null when disconnected or when the
    /// options are missing, and an empty list when the native count is 0. The ushort count caps the
    /// list at 65535 entries.
    /// </summary>
    protected unsafe List<ManagerInterface> GetAvailableInterfaces() {
      if (ConnectionState != ConMonManagerClientConnectionState.Connected) {
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to get available interfaces when disconnected");
        return null;
      }
      cmm_options* options = Module1.cmm_client_get_system_options(ConMonManagerClient);
      if (options == null) {
        object[] optionsObjects = new object[] { "SolteRen::ConMon::ManagerClient::GetAvailableInterfaces" };
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} - system options null", optionsObjects);
        GC.KeepAlive(this);
        return null;
      }
      ushort count = Module1.cmm_options_num_interfaces(options);
          var ret = new List<ManagerInterface>(count);
      for (int i = 0; i < count; ++i) {
        cmm_interface* iface = Module1.cmm_options_interface_at_index(options, (ushort)i);
        ret.Add(MakeManagerInterface(iface));
      }
          GC.KeepAlive(this);
      return ret;
    }

    /// <summary>
    /// Walks from the system state to its current config and then to its interfaces. Each missing
    /// link is logged with this method's name and gives null. The list keeps the configured order,
    /// which GetInterfacesSummary reads as primary and then secondary.
    /// </summary>
    protected unsafe List<ManagerInterface> GetConfiguredInterfaces() {
      if (ConnectionState != ConMonManagerClientConnectionState.Connected) {
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to get configured interfaces when disconnected");
        return null;
      }
      cmm_state* state = Module1.cmm_client_get_system_state(ConMonManagerClient);
      if (state == null) {
        object[] stateObjects = new object[] { "SolteRen::ConMon::ManagerClient::GetConfiguredInterfaces" };
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} - system state null", stateObjects);
        GC.KeepAlive(this);
        return null;
      }
      cmm_config* config = Module1.cmm_state_get_current_config(state);
      if (config == null) {
        object[] configObjects = new object[] { "SolteRen::ConMon::ManagerClient::GetConfiguredInterfaces" };
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "{0} - system config null", configObjects);
        GC.KeepAlive(this);
        return null;
      }
      ushort count = Module1.cmm_config_num_interfaces(config);
          var ret = new List<ManagerInterface>(count);
      for (int i = 0; i < count; ++i) {
        cmm_interface* iface = Module1.cmm_config_interface_at_index(config, (ushort)i);
        ret.Add(MakeManagerInterface(iface));
      }
          GC.KeepAlive(this);
      return ret;
    }

    /// <summary>
    /// Tags each available interface by its position in the configured list: index 0 is primary, 1
    /// is secondary, and later or absent ones are untagged. For example, available A, B, C with
    /// configured B, A gives "[A [secondary]] [B [primary]] [C] " in single-line form. Each entry
    /// is followed by a space or a new line, and a null configured list leaves every entry
    /// untagged.
    /// </summary>
    protected string GetInterfacesSummary([MarshalAs(UnmanagedType.U1)] bool @singleLine) {
      if (ConnectionState != ConMonManagerClientConnectionState.Connected) {
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "Unable to get interfaces summary when disconnected");
        return "Not ready";
      }
      List<ManagerInterface> available = GetAvailableInterfaces();
      if (available == null || available.Count == 0) {
        return "No interfaces";
      }
      List<ManagerInterface> configured = GetConfiguredInterfaces();
      var builder = new StringBuilder();
      foreach (ManagerInterface iface in available) {
        builder.Append("[").Append(iface.ToString());
        // IndexOf relies on ManagerInterface equality to match the same interface across the two
        // separately built lists.
        int index = configured != null ? configured.IndexOf(iface) : -1;
        if (index == 0) {
          builder.Append(" [primary]");
        } else if (index == 1) {
          builder.Append(" [secondary]");
        }
        builder.Append("]");
        if (@singleLine) {
          builder.Append(" ");
        } else {
          builder.AppendLine();
        }
      }
      return builder.ToString();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    protected unsafe bool HasActiveRequest() {
      bool ret = Module1.cmm_client_has_active_request(ConMonManagerClient) != 0;
      GC.KeepAlive(this);
      return ret;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    protected unsafe bool CancelActiveRequest() {
      cmm_client* client = ConMonManagerClient;
      if (Module1.cmm_client_has_active_request(client) != 0) {
        s_traceSource.TraceEvent(TraceEventType.Information, 0, "Cancelling request to set Dante CMM system config.");
        uint result = Module1.cmm_client_cancel_active_request(client);
        if (result != 0) {
          object[] resultObjects = new object[] { Module1.ResultToString((Result)result) };
          s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to cancel request to set system config: {0}", resultObjects);
          GC.KeepAlive(this);
          return false;
        }
      }
      GC.KeepAlive(this);
      return true;
    }

    internal unsafe void ProcessEventCallback(cmm_client_event_info_t* @eventInfo) {
      // The event flags are read as the first int of the native event struct.
      int clientEvent = *(int*)@eventInfo;
      // The state is checked first, so overrides see the new state before the connected test
      // below.
      if ((clientEvent & ClientEventConnectionStateChanged) != 0) {
        ConMonManagerClientConnectionState clientConnectionState = (ConMonManagerClientConnectionState)Module1.cmm_client_get_connection_state(ConMonManagerClient);
        CheckForConnectionStateChanged(clientConnectionState);
      }
      // Events that arrive while not connected stop here, so options changes are handled only when
      // connected; this read may also fire the state handler.
      if (((bool)(ConnectionState == global::SolteRen.ConMon.ConMonManagerClientConnectionState.Connected)) == false) {
        GC.KeepAlive(this);
        return;
      }
      if ((clientEvent & ClientEventOptionsChanged) != 0) {
        HandleOptionsChanged();
      }
      GC.KeepAlive(this);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    protected unsafe bool ClientConnect() {
      s_traceSource.TraceEvent(TraceEventType.Information, 0, "Connecting client.");
      uint result = Module1.cmm_client_connect(ConMonManagerClient);
      if (result != 0)
      {
        string err = Module1.ResultToString((Result)result);
        s_traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Error connecting CMM Client: {0}", err));
        GC.KeepAlive(this);
        return false;
      }
      GC.KeepAlive(this);
      return true;
    }
    
    /// <summary>
    /// The native result is not examined; the new state shows up on a later ConnectionState read or
    /// event.
    /// </summary>
    protected unsafe void ClientDisconnect() {
      s_traceSource.TraceEvent(TraceEventType.Information, 0, "Disconnecting client.");
      Module1.cmm_client_disconnect(ConMonManagerClient);
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Override point for state changes. It is called only from CheckForConnectionStateChanged,
    /// after m_lastKnownConnectionState already holds newState.
    /// </summary>
    protected virtual void HandleConnectionStateChanged (ConMonManagerClientConnectionState oldState, ConMonManagerClientConnectionState newState) {
      object[] connStateObjects = new object[] { newState };
      s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Connection state is now {0}.", connStateObjects);
    }

    /// <summary>
    /// Does nothing once m_id is zero, so repeated disposal is harmless. Otherwise it terminates
    /// and then deletes the native client, deregisters it and clears the handle.
    /// </summary>
    private unsafe void ReleaseNativeClient() {
      if (m_id != IntPtr.Zero) {
        cmm_client* client = ConMonManagerClient;
        Module1.cmm_client_terminate(client);
        Module1.cmm_client_delete(client);
        // Remove this instance from  global list
        Instances.Deregister(m_id);
        m_id = IntPtr.Zero;
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Reinterprets m_id as the native client pointer; after release this gives a null pointer.
    /// </summary>
    private unsafe cmm_client* ConMonManagerClient {
      get {
        return (cmm_client*)m_id.ToPointer();
      }
    }

    /// <summary>
    /// Stores the new state before calling the handler, so a handler that reads ConnectionState
    /// again sees no difference and does not fire twice for one change.
    /// </summary>
    private unsafe void CheckForConnectionStateChanged (ConMonManagerClientConnectionState currentState) {
      ConMonManagerClientConnectionState oldState = m_lastKnownConnectionState;
      if (oldState != currentState) {
        m_lastKnownConnectionState = currentState;
        HandleConnectionStateChanged(oldState, currentState);
      }
    }

    /// <summary>
    /// A missing options pointer is logged but processing goes on. The summary is traced only when
    /// connected and when both system options and system state are reported valid.
    /// </summary>
    private unsafe void HandleOptionsChanged() {
      cmm_options* options = Module1.cmm_client_get_system_options(ConMonManagerClient);
      if (options == null) {
        s_traceSource.TraceEvent(TraceEventType.Error, 0, "System options null");
      }

      if ((bool)(this.ConnectionState == ConMonManagerClientConnectionState.Connected) && SystemOptionsValid() && SystemStateValid()) {
        object[] optionsObjects = new object[] { GetInterfacesSummary(true) };
        s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Options changed; interfaces now: {0}.", optionsObjects);
      } else {
        s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "Options changed but Client not ready.");
      }
      GC.KeepAlive(this);
    }

    private void HandleStateChanged() {
      // Not implemented by default.
    }

    private void HandleProcessChanged() {      
      // Not implemented by default.
    }

    private void HandleRequestCompleted() {
      // Not implemented by default.
    }

    /// <summary>
    /// true (from Dispose()) also disconnects and frees the marshal context; false releases only
    /// the native client.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
    {
        if (A_0)
        {
            DisposeManaged();
        }
        else
        {
            ReleaseNativeClient();
        }
    }

        public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

        /// <summary>
        /// Maps native client pointers back to their managed instances, comparing keys by pointer
        /// value.
        /// </summary>
        internal static ManagerClientRegistry Instances = new ManagerClientRegistry(IntPtrEqualityComparer.Instance);
    }
}
namespace SolteRen {
  internal class ManagerClientRegistry {
    private Dictionary<IntPtr, ManagerClient> m_instances;

    public ManagerClientRegistry(IEqualityComparer<IntPtr> equalityComparer) {
      m_instances = new Dictionary<IntPtr, ManagerClient>(equalityComparer);
    }

    /// <summary>
    /// Returns false and keeps the existing entry when the key is already present; the check and
    /// the add run inside one Lock scope.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool Register(IntPtr @key, ManagerClient @value) {
      using (new Lock(m_instances)) {
        if (m_instances.ContainsKey(@key)) {
          return false;
        }
        ((Dictionary<IntPtr, ManagerClient>)m_instances).Add(@key, @value);
      }

      return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool Deregister(IntPtr @key) {
      bool ret;
      using (new Lock(m_instances)) {
        ret = m_instances.Remove(@key);
      }
      return ret;
    }

    /// <summary>
    /// Returns null when the key is not registered.
    /// </summary>
    public ManagerClient Get(IntPtr @key) {
      global::SolteRen.ConMon.ManagerClient ret = null;
      using (new Lock(m_instances)) {
        ret = null;
                if (!m_instances.TryGetValue(key, out ret))
                {
                    return null;
                }
      }
      return ret;
    }

    public int Count { get { return m_instances.Count; } }
    /// <summary>
    /// Returns a snapshot array filled inside the Lock scope, so callers can iterate it while
    /// registrations change.
    /// </summary>
    public ManagerClient[] All {
      get {
        using (new Lock(m_instances)) {
          Dictionary<IntPtr, ManagerClient>.ValueCollection all = m_instances.Values;
          var vec = new global::SolteRen.ConMon.ManagerClient[all.Count];
          int i = 0;
          foreach (global::SolteRen.ConMon.ManagerClient instance in all) {
            vec[i] = instance;
            ++i;
          }
          return vec;
        }
      }
    }

    /// <summary>
    /// Returns the dictionary's live values view, which reflects later Register and Deregister
    /// calls, unlike the array from All.
    /// </summary>
    public Dictionary<IntPtr, ManagerClient>.ValueCollection ValueCollection
    {
      get
      {
        return m_instances.Values;
      }
    }
  }
}
