using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
  /// <summary>
  /// A component of the server that groups pre-configured dual-domain devices.
  /// </summary>
  /// <remarks>
  /// Devices reported as configured are assigned to the "DDR" group. When a device is no longer
  /// reported as configured, or is removed, it is assigned back to the device-discovery group.
  /// </remarks>
  [Export (typeof (IServerBootstrapComponent))]
  [PartCreationPolicy (CreationPolicy.Shared)]
  internal sealed class TdmSynchronizationAddressManagementComponent : IServerBootstrapComponent
  {
    /// <summary>
    /// The grouping id of configured devices
    /// </summary>
    public const string dataId = "DDR";

    /// <summary>
    /// The NetHost groups manager
    /// </summary>
    private readonly DomainsManager netHostsManager;

    /// <summary>
    /// A provider of group Ids
    /// </summary>
    private readonly IProvidesGroupingIds groupIdsProvider;

    /// <summary>
    /// Detectors for pre-configured devices
    /// </summary>
    private readonly ConfiguredDeviceDetector[] configuredDeviceDetectors;

    /// <summary>
    /// The devices currently assigned to the configured group
    /// </summary>
    private readonly HashSet<DanteDeviceDriver> configuredConcertTieLines = new HashSet<DanteDeviceDriver>();

    /// <summary>
    /// Initializes a new instance of the <see cref="TdmSynchronizationAddressManagementComponent"/> class.
    /// </summary>
    /// <param name="netHostsManager">
    /// The NetHost groups manager
    /// </param>
    /// <param name="groupIdsProvider">
    /// A provider of group Ids
    /// </param>
    /// <param name="configuredDeviceDetectors">
    /// Detectors for pre-configured devices
    /// </param>
    [ImportingConstructor]
    private TdmSynchronizationAddressManagementComponent(
      DomainsManager                   netHostsManager,
      IProvidesGroupingIds        groupIdsProvider,
      [ImportMany] IEnumerable<ConfiguredDeviceDetector> configuredDeviceDetectors)
    {
      // Shared set of devices in the DDR group; every handler locks it, since detectors may raise
      // events on other threads.
      this.netHostsManager        = netHostsManager;
      this.groupIdsProvider       = groupIdsProvider;
      this.configuredDeviceDetectors = configuredDeviceDetectors.ToArray();
      foreach (var detector in this.configuredDeviceDetectors)
      {
        detector.DetectedConfiguredDevice           += this.ConfiguredDeviceDetectorDetectedConfiguredDevice;
        detector.DeviceConfigurationChanged         += this.ConfiguredDeviceDetectorDeviceConfigurationChanged;
        detector.PreConfiguredDeviceRemoved         += this.ConfiguredDeviceDetectorPreConfiguredDeviceRemoved;
      }
    }

    /// <summary>
    /// Attempts to group the given configured device
    /// </summary>
    /// <param name="configuredDevice">
    /// The configured device
    /// </param>
    private void TryAddConfiguredTieLine(DanteDeviceDriver configuredDevice)
    {
      // The set prevents reassigning a device that is already grouped.
      if (this.configuredConcertTieLines.Contains(configuredDevice))
      {
        return;
      }

      // The group is assigned first and the device recorded afterwards, followed by a sweep for
      // devices no longer configured.
      this.netHostsManager.AssignToGroup(configuredDevice.NetHost.Address, new GroupingID(TdmSynchronizationAddressManagementComponent.dataId));
      this.configuredConcertTieLines.Add(configuredDevice);
      // Handles configuration changes where a different device stops being reported as configured.
      this.RemoveConfiguredTieLinesFromAvailableGroup();
    }

    /// <summary>
    /// Attempts to un-group the given configured device
    /// </summary>
    /// <param name="configuredDevice">
    /// The configured device
    /// </param>
    private void TryRemoveConfiguredTieLine(DanteDeviceDriver configuredDevice)
    {
      if (!this.configuredConcertTieLines.Contains(configuredDevice))
      {
        return;
      }

      this.configuredConcertTieLines.Remove(configuredDevice);
      // Unconfigured devices go back to the device-discovery group.
      this.netHostsManager.AssignToGroup(configuredDevice.NetHost.Address, this.groupIdsProvider.GetGroupingId(DeviceOrigin.DeviceDiscovery));
    }

    /// <summary>
    /// Un-groups grouped devices that no detector reports as configured
    /// </summary>
    private void RemoveConfiguredTieLinesFromAvailableGroup()
    {
      // ToArray snapshots the set so that TryRemoveConfiguredTieLine can modify it during the
      // loop.
      var tieLinesToBeRemovedFromAvailableGroup =
        this.configuredConcertTieLines.ToArray()
            .Where(entry => this.configuredDeviceDetectors.Any(detector => detector.DeviceIsConfigured(entry)) == false);
      foreach (var tieLine in tieLinesToBeRemovedFromAvailableGroup)
      {
        this.TryRemoveConfiguredTieLine(tieLine);
      }
    }

    #region Instance Event Handlers

#pragma warning disable IDE1006 // Naming Styles

    /// <summary>
    /// Called when a configured device is detected on the network
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void ConfiguredDeviceDetectorDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      lock (this.configuredConcertTieLines)
      {
        this.TryAddConfiguredTieLine(e.DanteDevice);
      }
    }

    /// <summary>
    /// Called when a configured device's configuration changes
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void ConfiguredDeviceDetectorDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
    {
      lock (this.configuredConcertTieLines)
      {
        // A change re-runs add: an already-grouped device is skipped, but the sweep still runs
        // only when a new device is added.
        this.TryAddConfiguredTieLine(e.DanteDevice);
      }
    }

    /// <summary>
    /// Called when a pre-configured device is removed
    /// </summary>
    /// <param name="sender">
    /// The object raising the event
    /// </param>
    /// <param name="e">
    /// The event arguments
    /// </param>
    private void ConfiguredDeviceDetectorPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
    {
      lock (this.configuredConcertTieLines)
      {
        this.TryRemoveConfiguredTieLine(e.DanteDevice);
      }
    }

#pragma warning restore IDE1006 // Naming Styles
    #endregion
  }
}
