/*
 * Base for Dante device drivers that are controlled through a private SerialConnection object
 * instead of ConMon. Incoming text goes to ProcessData, which splits it into messages, and each
 * message then goes to ParseAndProcessMessage; outgoing text goes through SendData. Changes to the
 * online state, the connection permission, the address or the port tear down the link and
 * reconnect it if that is allowed. By default, each change in link state marks the serial
 * parameters of the driver and its audio inputs as read-only or writable and asks them to refresh.
 * Subclasses supply the message format and can register parameters by name for lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice {
  /// <summary>
  /// The explicit interface members below expose the abstract connection settings and the private
  /// connection object to callers that hold the driver through its interfaces.
  /// </summary>
  public abstract class SerialDanteDeviceDriver<TDeviceParameterId> : DanteDeviceDriver<TDeviceParameterId>, global::PRIRORA.TempestDante.IODevice.StoreServiceDirectoryManager, IHostsSerialConnection where TDeviceParameterId : struct {
    public abstract bool IsConnectionAllowed { get; }

    protected abstract string ConnectionAllowedDebugString { get; }

    protected abstract string ConnectionAddress { get; set; }

    protected abstract int ConnectionPort { get; set; }

    public abstract bool SendGetMessage(string command);

    public abstract bool SendSetMessage(string parameter, string value); 

    protected abstract bool ParseAndProcessMessage(string message);

    protected abstract bool BuildData(IEnumerable<string> messages, out string data);
    
    protected abstract bool ProcessData(string dataToParse, out string[] messages);

    private readonly global::PRIRORA.TempestDante.IODevice.SerialConnection serialConnection = new global::PRIRORA.TempestDante.IODevice.SerialConnection();
    /// <summary>
    /// Keys are trimmed parameter names, so " Gain" and "Gain" refer to the same entry.
    /// </summary>
    private readonly Dictionary<string, DeviceParameter> registeredParameters = new Dictionary<string, DeviceParameter>();

    protected SerialDanteDeviceDriver(IHostsDevices host, ushort indexOnHost)
      : base(host, indexOnHost) {
      // Both hooks are set in the constructor so that data and state changes reach this driver
      // from the first connection onward; Dispose removes them.
      serialConnection.SetDataHandler(HandleSerialDataReceived);
      serialConnection.ConnectionChanged += HandleSerialConnectionStateChanged;
    }

    public override void BuildConMonDeviceHost() {
    }

    protected override DanteDotNet.ConMon.ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment) {
      // A serial driver uses no ConMon messaging; control goes over the serial link.
      return null;
    }

    string global::PRIRORA.TempestDante.IODevice.StoreServiceDirectoryManager.ConnectionAllowedDebugString {
      get { return ConnectionAllowedDebugString; }
    }

    global::PRIRORA.TempestDante.IODevice.SerialConnection global::PRIRORA.TempestDante.IODevice.StoreServiceDirectoryManager.ProcessDirectoryAndReplaceDomain {
      get { return serialConnection; }
    }

    string global::PRIRORA.TempestDante.IODevice.StoreServiceDirectoryManager.ConnectionAddress {
      get { return ConnectionAddress; }
      set { ConnectionAddress = value; }
    }

    int global::PRIRORA.TempestDante.IODevice.StoreServiceDirectoryManager.ConnectionPort {
      get { return ConnectionPort; }
      set { ConnectionPort = value; }
    }

    /// <summary>
    /// Gathers every ISerialDeviceParameter on the driver and on each audio input, sets their
    /// "IsSerialConnected" read-only state from the current link state, and then asks each one to
    /// refresh its value.
    /// </summary>
    private void UpdateSerialParameters() {
      ReadOnlyUpdater readOnlyUpdater = new ReadOnlyUpdater();

      var allDeviceParams = new List<DeviceParameter>();
      allDeviceParams.AddRange(GetDeviceParametersOfType<DeviceParameter>().Where(p => p is ISerialDeviceParameter));
      
      // When there is no audio IO collection, only the driver's own parameters are updated.
      var DeviceIOCollection = GetDeviceIOCollection(SubHostId.Audio);
      if (DeviceIOCollection != null) {
        foreach (var dio in DeviceIOCollection.Inputs.Cast<DanteDeviceIO>()) {
          allDeviceParams.AddRange(dio.GetDeviceParametersOfType<DeviceParameter>().Where(p => p is ISerialDeviceParameter));
        }
      }

      readOnlyUpdater.isConnected = serialConnection.IsConnected;
      // Update passes !isConnected as the read-only flag, so while the link is down the parameters
      // are read-only and once it is up they become writable.
      allDeviceParams.ForEach(readOnlyUpdater.Update);
      
      allDeviceParams.OfType<ISerialDeviceParameter>().ForEach(p => p.TryRefreshValueFromHost());
    }

    /// <summary>
    /// Carries the connection flag so that Update can be passed to ForEach as a method group.
    /// </summary>
    private sealed class ReadOnlyUpdater {
      public bool isConnected;

      internal void Update(DeviceParameter parameter) {
        parameter.UpdateReadOnly("IsSerialConnected", !this.isConnected, true);
      }
    }

    protected override void HandleBuiltAndRegisteredIO() {
      base.HandleBuiltAndRegisteredIO();
      UpdateSerialParameters();
    }

    protected override void HandleIsOnlineChanged() {
      // The link is restarted before the base class handles the change, so a device that has gone
      // offline is disconnected first.
      RestartSerialConnection();
      base.HandleIsOnlineChanged();
    }

    protected virtual void HandleConnectionAllowedChanged() {
      RestartSerialConnection();
    }

    protected virtual void HandleConnectionAddressChanged() {
      RestartSerialConnection();
    }

    protected virtual void HandleConnectionPortChanged() {
      RestartSerialConnection();
    }

    protected virtual void HandleConnectionStateChanged(bool isConnected) {
      UpdateSerialParameters();
    }

    bool IHostsSerialConnection.IsConnected {
      get { return serialConnection.IsConnected; }
    }
    private void HandleSerialConnectionStateChanged(object sender, EventArgs e) {
      // A null connection is reported as disconnected.
      HandleConnectionStateChanged(serialConnection?.IsConnected ?? false);
    }
    public bool RegisterForParameterUpdates(string parameterName, DeviceParameter parameter) {
      if (parameterName == null)
        return false;

      // Dictionary.Add throws when the same trimmed name is registered twice; a null name is
      // rejected with false and nothing is stored.
      registeredParameters.Add(parameterName.Trim(), parameter);
      return true;
    }

    /// <summary>
    /// Looks up by the trimmed name. A null name, or a name that was never registered, returns
    /// false and leaves parameter null.
    /// </summary>
    protected bool TryGetRegisteredParameterForName(string parameterName, out DeviceParameter parameter) {
      parameter = null;
      if (parameterName == null)
        return false;
      return registeredParameters.TryGetValue(parameterName.Trim(), out parameter);
    }

    private void HandleSerialDataReceived(string data) {
      string[] messages;
      if (ProcessData(data, out messages)) {
        foreach (string value in messages) {
          // A message that fails to parse is traced and skipped, and the remaining messages in the
          // batch are still processed.
          if (!ParseAndProcessMessage(value))
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ClientReadCallback: Malformed Message");
        }
      }
    }

    /// <summary>
    /// Always disconnects first, which also stops any pending retries. It reconnects only when
    /// connection is allowed, the device is online and the address is not blank; an address of "  "
    /// leaves the driver disconnected.
    /// </summary>
    private void RestartSerialConnection() {
      serialConnection?.Disconnect();
      if (IsConnectionAllowed && IsOnline && string.IsNullOrWhiteSpace(ConnectionAddress) == false) {
        serialConnection?.Connect(ConnectionAddress, ConnectionPort);
      }
    }

    protected void SendData(string dataToSend) {
      serialConnection?.SendData(dataToSend);
    }

    /// <summary>
    /// Unhooks the handlers before it disconnects, so that teardown raises no state callbacks into
    /// a driver that is being disposed; base.Dispose runs in finally even if this cleanup throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
      try {
        if (disposing) {
          registeredParameters.Clear();
          serialConnection.ConnectionChanged -= HandleSerialConnectionStateChanged;
          serialConnection?.SetDataHandler(null);
          ConnectionAddress = null;
          ConnectionPort = 0;
          serialConnection?.Disconnect();
        }
      }
      finally {
        base.Dispose(disposing);
      }
    }
  }
}
