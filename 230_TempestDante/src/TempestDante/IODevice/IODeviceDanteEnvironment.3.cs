/*
 * Shared MEF export of the Dante environment for IO devices, kept as a single instance guarded by
 * a lock. It routes browsing events to imported managers: Dante-enabled devices that are added or
 * modified go to the device manager's SortStore, and status changes go to DisconnectEditor for
 * devices or to the SDP manager for SDP nodes. When the ConMon client changes, the client is
 * handed to every imported user, and ClientAvailable is raised if the client is present. Metering
 * and SDP browsing are also gated by the environment configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice {
  [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(PRIRORA.TempestDante.TempestDanteEnvironment))]
  internal sealed class IODeviceDanteEnvironment : PRIRORA.TempestDante.TempestDanteEnvironment, IProvidesConMonClient {
    [Import] private TextFileOptionsDirectoryManager deviceManager;
    /// <summary>
    /// All matching exports are injected, and each one is given the ConMon client whenever it
    /// changes.
    /// </summary>
    [ImportMany] private IEnumerable<XmlFileConverterDirectoryManager> conMonClientUsers;
    [Import]
    private SdpDeviceManager SdpDeviceManager {
      get {
      return sdpDeviceManager; 
     }
      set
      { 
        sdpDeviceManager = value;
      }
    }
    private SdpDeviceManager sdpDeviceManager;

    private IODeviceDanteEnvironment() : base(MeteringServer.Instance) {
      // A second construction throws, so the static Instance always refers to the first
      // environment built.
      lock (instanceLock) {
        if (instance != null)
          throw new InvalidOperationException(GetType() + " has already been initialised");
        instance = this;
      }
    }
    private static readonly object instanceLock = new object();
    private static IODeviceDanteEnvironment instance;
    /// <summary>
    /// Reading this before the constructor has run fails the assertion and returns null.
    /// </summary>
    internal static IODeviceDanteEnvironment Instance {
      get {
        lock (instanceLock) {
          PriroraAssert.Assert(instance != null, "IODeviceDanteEnvironment Instance used before construction.");
          return instance;
        }
      }
    }

    /// <summary>
    /// Metering is on only when both the configuration and the base class enable it.
    /// </summary>
    public override bool MeteringIsEnabled {
      get {
        if (EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled == false)
          return false;
        return base.MeteringIsEnabled;
      }
    }

    protected override bool BrowseForSdps { get { return EnvironmentConfigurationSpecifier.Instance.BrowseForSdps; } }

    protected override void HandleConMonClientChanged() {
      base.HandleConMonClientChanged();
      foreach (var environment in conMonClientUsers) {
        environment.ShowSymbol(PRIRORA.DanteDotNet.DanteAPI.ConMonClient);
      }
      // Users are notified even when the client is null, but ClientAvailable is raised only when a
      // client exists.
      if (PRIRORA.DanteDotNet.DanteAPI.ConMonClient != null)
        ClientAvailable?.Invoke(this, EventArgs.Empty);
    }
    private bool IsManaged(SolteRen.Browsing.Device device) { return device.IsDanteEnabled; }

    protected override void ProcessNodeAdded(NetworkNode node) {
      base.ProcessNodeAdded(node);
      var device = node as SolteRen.Browsing.Device;
      if (device != null && IsManaged(device))
        deviceManager.SortStore(device);
    }

    protected override void ProcessNodeModified(NetworkNode node) {
      base.ProcessNodeModified(node);
      var device = node as SolteRen.Browsing.Device;
      if (device != null && IsManaged(device))
        deviceManager.SortStore(device);
    }

    /// <summary>
    /// The base class handles the change first. A node that is a Device but not Dante-enabled is
    /// ignored and is not checked as an SDP.
    /// </summary>
    protected override void ProcessNodeNetworkStatusChanged(NetworkNode node, PRIRORA.DanteDotNet.Browsing.NodeNetworkStatus nodeNetworkStatus) {
      base.ProcessNodeNetworkStatusChanged(node, nodeNetworkStatus);

      var device = node as SolteRen.Browsing.Device;
      if (device != null) {
        if (IsManaged(device))
          deviceManager.DisconnectEditor(device, nodeNetworkStatus);
      } else {
        Sdp sdp = node as Sdp;
        if (sdp != null)
          SdpDeviceManager.UpdateOrBuildSdpDevice(sdp, nodeNetworkStatus);
      }
    }
    PRIRORA.DanteDotNet.ConMon.Client IProvidesConMonClient.Client { get { return PRIRORA.DanteDotNet.DanteAPI.ConMonClient; } }
    public event EventHandler ClientAvailable;

    /// <summary>
    /// Reports whether a ConMon client exists, separately from Client, which returns the client
    /// itself.
    /// </summary>
    bool IProvidesConMonClient.ClientIsAvailable { get { return PRIRORA.DanteDotNet.DanteAPI.ConMonClientExists; } }
  }
}
