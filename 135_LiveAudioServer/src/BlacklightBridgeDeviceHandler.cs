/*
 * Tracks which Dante device is configured for each primary Blacklight port, and passes device
 * events on to the base class only while that port is in bridge mode. The portDanteDevices array
 * is created once the port drivers are built. It is indexed by port and guarded by locking on the
 * array itself, and until it exists every override does nothing. Configuration events fill a
 * port's slot and removal events clear every slot that holds the device. A mode change connects
 * the port's device when the port enters bridge mode, or releases it when the port leaves, unless
 * another port in a different mode holds the same device.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;


namespace LiveAudioServer
{
// ReSharper disable CheckNamespace

  /// <summary>
  /// Handles the Dante devices of the Blacklight ports as bridge devices only while their port is in bridge mode.
  /// </summary>
  [Export(typeof(IServerBootstrapComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    sealed class BlacklightBridgeDeviceHandler : PaneSerializerGroupAttribute
  {
    /// <summary>
    /// Source of the primary port drivers, whose order matches the indexes of portDanteDevices.
    /// </summary>
    private readonly BlacklightPortDriversManager portDriversManager;
    /// <summary>
    /// One entry per primary port, holding the Dante device configured for that port or null; it
    /// stays null until OnPortDriversBuilt runs.
    /// </summary>
    private DanteDeviceDriver[] portDanteDevices;

    [ImportingConstructor]
    BlacklightBridgeDeviceHandler(BlacklightPortDriversManager blacklightPortDriversManager, ConfiguredBridgeDeviceDetector configuredBridgeDeviceDetector)
      : base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector>{configuredBridgeDeviceDetector})
    {
      portDriversManager = blacklightPortDriversManager;
      // OnPortDriversBuilt sizes the slot array, so nothing is recorded for any port before it
      // runs.
      portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
    }

    /// <summary>
    /// Returns Off for an index with no matching primary port driver, so callers can test any index
    /// without a range check.
    /// </summary>
    private BlacklightPortMode GetPortMode(int portIndex)
    {
      if(portDriversManager == null)
        return BlacklightPortMode.Off;
      if (portDriversManager.AllPrimaryBlacklightPortDrivers.Length <= portIndex)
        return BlacklightPortMode.Off;
      return portDriversManager.AllPrimaryBlacklightPortDrivers[portIndex].ConfiguredBlacklightPortMode.BlacklightPortMode;
    }

    private void OnPortDriversBuilt(object sender, EventArgs e)
    {
      // A new array is created on each call, so any devices recorded before are dropped.
      portDanteDevices = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
      lock(portDanteDevices)
        foreach (var priPort in portDriversManager.AllPrimaryBlacklightPortDrivers)
          {
            portDanteDevices[priPort.IndexInRange] = null;
            // Subscribes to every primary port, so any port's mode change can connect or release
            // its device.
            priPort.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
          }
    }

    /// <summary>
    /// True when some other slot holds the same device reference and that port's current mode
    /// differs from portMode. For example, with portMode Off, ports 0 and 2 share a device and port
    /// 2 is in bridge mode: checking port 0 returns true, so the device is kept.
    /// </summary>
    private bool IsUsedByOtherPortInOtherMode(int portIndex, DanteDeviceDriver danteDevice, BlacklightPortMode portMode)
    {
      bool isUsed = false;
      if (portDanteDevices != null)
          lock(portDanteDevices)
          for (var everyIndex = 0; everyIndex < portDanteDevices.Length; everyIndex++)
            if (everyIndex != portIndex && ReferenceEquals(portDanteDevices[everyIndex], danteDevice) && GetPortMode(everyIndex) != portMode)
              isUsed = true;
      return isUsed;
    }
    private void OnBlacklightPortModeChanged(object sender, EventArgs e)
    {
      if (portDanteDevices == null)
        return;
      lock (portDanteDevices)
      {
        var portModeArgs = e as BlacklightPortModeEventArgs;
        if (portModeArgs == null)
          return;
        // Converts the event's port number into the array index used here.
        var everyIndex = AssignerRegularity.TransceiversOrRigs.ToIndex(portModeArgs.PortNumber);
        // A port with no configured device has nothing to connect or release.
        if (portDanteDevices[everyIndex] == null)
          return;
        var portMode = portModeArgs.EnumValue;
        if (portMode.IsBridgeMode())
          ConnectProcessAndClearServer(portDanteDevices[everyIndex]);
        else
        {
          // The device is released only when no port in a different mode still uses it.
          if (!IsUsedByOtherPortInOtherMode(everyIndex, portDanteDevices[everyIndex], portMode))
            UncheckDockingPaneAndClearServer(portDanteDevices[everyIndex]);
        }
      }
    }

    /// <summary>
    /// Visits every port. A device is released only when its port is not in bridge mode,
    /// JoinSolutionAndClearServer returns false and no other port in a different mode shares it.
    /// Because the conditions short-circuit, JoinSolutionAndClearServer is called only for
    /// non-bridge ports that have a device.
    /// </summary>
    protected override void FreeProcessAndClearServer()
    {
      if (portDanteDevices != null)
        lock (portDanteDevices)
          for (var everyIndex = 0; everyIndex < portDanteDevices.Length; everyIndex++)
          {
            var portMode = GetPortMode(everyIndex);
            var danteDevice = portDanteDevices[everyIndex];
            if (danteDevice != null &&
                !portMode.IsBridgeMode() && 
                !JoinSolutionAndClearServer(danteDevice) && 
                !IsUsedByOtherPortInOtherMode(everyIndex, danteDevice, portMode))
              UncheckDockingPaneAndClearServer(danteDevice);
          }
    }
    protected override void ReplaceGroupAndClearServer(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      if (portDanteDevices != null)
        lock (portDanteDevices)
        {
          // TdmPortNumber counts from one, so TDM port 1 is stored at index 0.
          var portIndex = e.DeviceConfiguration.TdmPortNumber - 1;
          portDanteDevices[portIndex] = e.DanteDevice;
          // The device is always recorded, but the base class only sees it while the port is in
          // bridge mode; a later mode change picks it up.
          if (GetPortMode(portIndex).IsBridgeMode())
            base.ReplaceGroupAndClearServer(sender, e);
        }
    }
    protected override void SplitMenuAndClearServer(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      if (portDanteDevices != null)
        lock (portDanteDevices)
        {
          // The same one-based to zero-based conversion as in ReplaceGroupAndClearServer.
          var portIndex = e.DeviceConfiguration.TdmPortNumber - 1;
          portDanteDevices[portIndex] = e.DanteDevice;
          if (GetPortMode(portIndex).IsBridgeMode())
            base.SplitMenuAndClearServer(sender, e);
        }
    }
    protected override void SearchResourceAndClearServer(object sender, DanteDeviceEventArgs e)
    {
      if (portDanteDevices != null)
        lock (portDanteDevices)
        {
          // A device can be recorded for several ports, so every slot holding this reference is
          // cleared.
          for (var everyIndex = 0; everyIndex < portDanteDevices.Length; everyIndex++)
            {
              if(ReferenceEquals(portDanteDevices[everyIndex],e.DanteDevice))
                portDanteDevices[everyIndex] = null;
            }
          // Unlike the configuration overrides, this is passed on whatever the port modes are, as
          // long as the slot array exists.
          base.SearchResourceAndClearServer(sender, e);
        }
    }
  }
}
