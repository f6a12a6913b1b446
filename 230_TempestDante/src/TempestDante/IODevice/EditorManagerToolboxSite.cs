/*
 * Builds or updates the driver objects for a device found by browsing. FreeCondition first checks
 * that browsing supplied enough properties, then queues work on DriverOperationQueue: the resolver
 * returns the drivers already present and says whether building is allowed, and the builder
 * creates only drivers of types not yet present. ConnectEmulator does not queue; it runs on the
 * caller's thread and copies a network status onto each driver the lookup returns for the device
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
  /// <summary>
  /// With a Shared creation policy the container hands out one instance, so both injected
  /// collaborators are shared by every caller.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class EditorManagerToolboxSite
  {
    private readonly TreeNodeResolverToolboxSite deviceDriverResolver;

    private static readonly TraceSource trace = new SeverityTraceSource( "TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", SourceLevels.Information );
    private readonly DomainScopeToolboxSite driverBuilder;

    [ImportingConstructor]
    internal EditorManagerToolboxSite( TreeNodeResolverToolboxSite deviceDriverResolver, DomainScopeToolboxSite driverBuilder )
    {
      this.deviceDriverResolver = deviceDriverResolver;
      this.driverBuilder = driverBuilder;
    }
    /// <summary>
    /// Check whether we have all required information available for the device and determine whether
    /// we need to build a new driver for the device.
    /// </summary>
    public void FreeCondition( Device browsedDevice )
    {
      PriroraAssert.Assert( browsedDevice != null, "browsedDevice != null" );

      // A null result means the browsed device lacks required properties, so nothing is queued.
      var browsedDeviceProperties = BrowsedDeviceProperties.ConnectEmulator( browsedDevice );
      if( browsedDeviceProperties == null )
      {
        trace.TraceEvent(
          TraceEventType.Verbose,
          0,
          "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.",
          browsedDevice );
        return;
      }
      // The lambda runs later on the operation queue, so this method returns before any driver is
      // resolved or built; it captures the device and its properties.
      DriverOperationQueue.Instance.EnqueueAction( () =>
      {
        trace.TraceEvent(
          TraceEventType.Verbose,
          0,
          "UpdateOrBuildDeviceDrivers({0})",
          browsedDevice );

        // The resolver returns the current drivers and, through the out value, whether new ones
        // may be built; a false value stops the queued work without building.
        var existingDeviceDrivers = this.deviceDriverResolver.FreeCondition( browsedDeviceProperties, out var neededForBuild );
        if( !neededForBuild )
        {
          trace.TraceEvent(
            TraceEventType.Verbose,
            0,
            "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.",
            browsedDevice, browsedDeviceProperties );
          return;
        }

        // Only the count of built drivers is used here, for the trace message.
        var builtDrivers = BuildMissingDeviceDrivers( browsedDeviceProperties, existingDeviceDrivers );
        trace.TraceEvent(
          TraceEventType.Verbose,
          0,
          "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.",
          browsedDevice,
          builtDrivers.Count,
          browsedDeviceProperties );
      } );
    }
    /// <summary>
    /// Updates the device drivers of the device with the specified device network status.
    /// </summary>
    /// <remarks>
    /// Calling device name is sufficient to find the drivers.
    /// </remarks>
    public void ConnectEmulator( Device browsedDevice, NodeNetworkStatus deviceNetworkStatus )
    {
      // The match is by device name alone, so drivers are found without the full browsed
      // properties.
      foreach( var deviceDriver in PRIRORA.TempestDante.IODevice.DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDevice.Name, false) )
      {
        trace.TraceEvent(
          TraceEventType.Verbose,
          0,
          "Updating device driver {0} with device network status {1}",
          deviceDriver, deviceNetworkStatus );
        deviceDriver.NodeNetworkStatus = deviceNetworkStatus;
      }
    }

    private HashSet<DanteDeviceDriver> BuildMissingDeviceDrivers( BrowsedDeviceProperties browsedDeviceProperties, HashSet<DanteDeviceDriver> existingDeviceDrivers )
    {
      PriroraAssert.Assert( browsedDeviceProperties != null, "browsedDeviceProperties != null" );
      PriroraAssert.Assert( existingDeviceDrivers != null, "existingDeviceDrivers != null" );

      // For example, if the existing drivers have types A and B, the filter rejects A and B and
      // accepts every other type, so at most one driver per type is added.
      var existingDriverTypes = new HashSet<Type>( existingDeviceDrivers.Select( d => d.GetType() ) ); //extract type of each device driver currently in set

      // The builder calls the predicate to decide which driver types to create and returns the set
      // it built.
      return this.driverBuilder.FreeCondition( browsedDeviceProperties, type => !existingDriverTypes.Contains( type ) );
    }
  }
}
