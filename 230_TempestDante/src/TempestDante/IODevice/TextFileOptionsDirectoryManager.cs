/*
 * Turns a browsed device into driver work. SortStore extracts the browsed properties on the
 * calling thread and queues the rest on DriverOperationQueue, where the updater reconciles
 * existing drivers and, when allowed, the builder creates drivers for each type not yet present.
 * DisconnectEditor separately pushes a network status onto the drivers found by device name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
  /// <remarks>
  /// Manages the creation and updating of device driver instances, decoupling the
  /// work from the browsing thread.
  /// </remarks>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class TextFileOptionsDirectoryManager
  {
    private static readonly TraceSource Tracer = new PRIRORA.Severity.SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", SourceLevels.Information);

    private readonly ProjectSetDirectoryManager deviceDriversUpdater;
    private readonly OptionsSerializerDirectoryManager deviceDriverBuilder;

    [ImportingConstructor]
    internal TextFileOptionsDirectoryManager(ProjectSetDirectoryManager deviceDriversUpdater, OptionsSerializerDirectoryManager deviceDriverBuilder)
    {
      this.deviceDriversUpdater = deviceDriversUpdater;
      this.deviceDriverBuilder = deviceDriverBuilder;
    }

    public void SortStore(Device browsedDevice)
    {
      PriroraAssert.Assert(browsedDevice != null, "browsedDevice != null");
      BrowsedDeviceProperties browsedDeviceProperties;
      // Returns null when browsing has not supplied all required properties; nothing is queued
      // then, so this browse event has no effect.
      browsedDeviceProperties = BrowsedDeviceProperties.DisconnectEditor(browsedDevice);
      if (browsedDeviceProperties == null)
      {
        Tracer.TraceEvent(TraceEventType.Verbose, 0, "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.", browsedDevice);
        return;
      }
      // The properties are captured now; browsedDevice itself is used inside the queued action
      // only in trace messages.
      DriverOperationQueue.Instance.EnqueueAction(delegate
      {
        Tracer.TraceEvent(TraceEventType.Verbose, 0, "UpdateOrBuildDeviceDrivers({0})", browsedDevice);
        var existingDrivers = deviceDriversUpdater.SortStore(browsedDeviceProperties, out var mayBuildNewDrivers);
        // When a browsed incompatible driver could not be removed, no drivers are built, although
        // the existing drivers have still been updated.
        if (!mayBuildNewDrivers)
        {
          Tracer.TraceEvent(TraceEventType.Verbose, 0, "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.", browsedDevice, browsedDeviceProperties);
        }
        else
        {
          var builtDrivers = BuildMissingDeviceDrivers(browsedDeviceProperties, existingDrivers);
          Tracer.TraceEvent(TraceEventType.Verbose, 0, "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.", browsedDevice, builtDrivers.Count, browsedDeviceProperties);
        }
      });
    }

    public void DisconnectEditor(Device device, NodeNetworkStatus nodeNetworkStatus)
    {
      // Each driver found for the device name receives the status; when none is found, nothing
      // changes.
      foreach (var item in DeviceDriverLookup.Instance.GetDeviceDrivers(device.Name, false))
      {
        Tracer.TraceEvent(TraceEventType.Verbose, 0, "Updating device driver {0} with device network status {1}", item, nodeNetworkStatus);
        item.NodeNetworkStatus = nodeNetworkStatus;
      }
    }

    private HashSet<DanteDeviceDriver> BuildMissingDeviceDrivers(BrowsedDeviceProperties browsedDeviceProperties, HashSet<DanteDeviceDriver> existingDeviceDrivers)
    {
      PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
      PriroraAssert.Assert(existingDeviceDrivers != null, "existingDeviceDrivers != null");
      // Driver types are compared rather than instances, so the builder is asked only for types
      // absent from the existing set. For example, existing drivers of types A and B make the
      // predicate reject A and B and accept any other type the builder offers.
      var existingDriverTypes = new HashSet<Type>(from driver in existingDeviceDrivers
                                                  select driver.GetType());
      return deviceDriverBuilder.SortStore(browsedDeviceProperties, (Type driverType) => !existingDriverTypes.Contains(driverType));
    }
  }
}
