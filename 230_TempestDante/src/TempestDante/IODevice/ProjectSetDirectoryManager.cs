/*
 * Reconciles the device drivers already matched to a browsed device with that device's latest
 * properties. SortStore asks DeviceDriverLookup for the matching and the incompatible drivers,
 * removes incompatible drivers that were never browsed through the imported destroyer, and reports
 * through mayBuildNewDrivers whether new drivers may be created. It then updates every matching
 * driver, browsed ones directly and the others through the imported integrator, and follows each
 * with name reconciliation and the current network status.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
  /// <summary>
  /// This class is coupled to <see cref="DeviceDriverLookup"/>.
  /// </summary>
  /// <remarks>
  /// If you change the behavior of <see cref="SortStore"/>, you need to review the
  /// implementation and usage of <see cref="DeviceDriverLookup"/> and vice versa.
  /// </remarks>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class ProjectSetDirectoryManager
  {
    private static readonly TraceSource Tracer = new PRIRORA.Severity.SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater", SourceLevels.Warning);

    [Import]
    private AspectDesignerDirectoryManager DeviceDriverIntegrator { get; set; }

    [Import]
    private ActivitySetDirectoryManager DeviceDriverDestroyer { get; set; }

    public HashSet<DanteDeviceDriver> SortStore(BrowsedDeviceProperties browsedDeviceProperties, out bool mayBuildNewDrivers)
    {
      // Starts out permissive; only an incompatible driver that has already been browsed clears
      // it, and the loop continues so every other incompatible driver is still handled.
      mayBuildNewDrivers = true;
      var existingDrivers = DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDeviceProperties, out var incompatibleDrivers);
      if (incompatibleDrivers != null)
      {
        foreach (var driver in incompatibleDrivers)
        {
          // A browsed incompatible driver is left in place, so building new drivers alongside it
          // is refused.
          if (driver.HasBeenBrowsed)
          {
            Tracer.TraceEvent(TraceEventType.Error, 0, "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.", browsedDeviceProperties, driver);
            mayBuildNewDrivers = false;
            continue;
          }
          Tracer.TraceEvent(TraceEventType.Warning, 0, "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.", browsedDeviceProperties, driver);
          DeviceDriverDestroyer.ConnectToolbox(driver);
        }
      }
      UpdateDeviceDrivers(existingDrivers, browsedDeviceProperties);
      // The returned set is the lookup's matching set after the update, which the caller uses to
      // work out which drivers are missing.
      return existingDrivers;
    }

    private void UpdateDeviceDrivers(IEnumerable<DanteDeviceDriver> deviceDrivers, BrowsedDeviceProperties browsedDeviceProperties)
    {
      // Stays at its default when the device id no longer resolves to a device, so every driver
      // then receives the default status.
      var nodeNetworkStatus = default(NodeNetworkStatus);
      var device = browsedDeviceProperties.DeviceId.GetDevice();
      if (device != null)
      {
        nodeNetworkStatus = DanteAPI.Browser.GetNetworkNodeNetworkStatus(device);
      }
      foreach (var driver in deviceDrivers)
      {
        // Computed before the update calls run, so it compares against the name the driver had on
        // entry.
        var nameChanged = !driver.Name.Equals(browsedDeviceProperties.Name);
        if (driver.HasBeenBrowsed)
        {
          driver.DeleteDirectoryAndReplaceDomain(browsedDeviceProperties);
        }
        else
        {
          DeviceDriverIntegrator.SortStore(driver, browsedDeviceProperties);
        }
        // The browsed name replaces a changed name only when the driver is not applying its
        // current name, so a rename in progress is not overwritten.
        if (nameChanged && !driver.IsApplyingName(driver.Name))
        {
          driver.Name = browsedDeviceProperties.Name;
        }
        // When the browsed name matches a name being applied, that pending state is cleared.
        if (driver.IsApplyingName(browsedDeviceProperties.Name))
        {
          driver.ClearApplyingName();
        }
        driver.NodeNetworkStatus = nodeNetworkStatus;
      }
    }
  }
}
