using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
  /// <summary>
  /// Matches the instantiation of <see cref="RoutingDevice"/> objects for Dante devices with <see cref="DanteDeviceDriver"/> objects that 
  /// manage the device.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(DeviceComponentBuilder))]
  internal sealed class RoutingDeviceAssigner : DeviceComponentBuilder
  {
    #region Construction and Destruction

    /// <summary>
    /// Shared export, so one instance holds these registry subscriptions for the life of the
    /// container; they are never removed.
    /// </summary>
    public RoutingDeviceAssigner()
    {
      // Handles devices that appear after their drivers, while HandleDeviceIntegrated covers
      // drivers that appear after their devices, so either order ends with the link made.
      RoutingDeviceRegistry.Instance.RegisteredDevice += OnRoutingDeviceRegistered;
      // Without this, drivers would keep a reference to a routing device the registry no longer
      // holds.
      RoutingDeviceRegistry.Instance.DeregisteredDevice += OnRoutingDeviceDeregistered;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Sets the <see cref="DanteDeviceDriver.DanteRoutingDeviceHost"/> of <see paramref="danteDeviceDriver"/> to the <see cref="RoutingDevice"/>
    /// with name equal to the name of <see paramref="danteDeviceDriver"/>.
    /// </summary>
    /// <param name="danteDeviceDriver">Driver who's <see cref="DanteDeviceDriver.DanteRoutingDeviceHost"/> shall be set to the
    /// <see cref="RoutingDevice"/> with name equal to the name of <see paramref="danteDeviceDriver"/>.</param>
    /// <remarks>This call does nothing if no <see cref="RoutingDevice"/> exists with a provisional name equal to the name of 
    /// <see paramref="danteDeviceDriver"/>.</remarks>
    private void AssignRoutingDeviceToDriver(DanteDeviceDriver danteDeviceDriver)
    {
      // Matching is by provisional name only; a driver whose name differs from the device's
      // provisional name is never linked here.
      RoutingDevice routingDevice = RoutingDeviceRegistry.Instance.GetDeviceByProvisionalName(danteDeviceDriver.Name);

      // Not an error: the device may register later, and OnRoutingDeviceRegistered will then make
      // the link.
      if(routingDevice == null)
      {
        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Found no routing device to assign {0} to.", danteDeviceDriver);
        return;
      }

      danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
      traceSource.TraceEvent(TraceEventType.Verbose, 0, "Assigned existing Dante routing device [{0}] to new driver [{1}].", routingDevice, danteDeviceDriver);
    }

    /// <summary>
    /// Sets the <see cref="DanteDeviceDriver.DanteRoutingDeviceHost"/> of any <see cref="DanteDeviceDriver"/> the manages a Dante device with
    /// provisional name <see paramref="routingDevice"/> with name equal to the name <see paramref="routingDevice"/>.
    /// </summary>
    /// <param name="routingDevice">All the <see cref="DanteDeviceDriver"/> objects that manage a Dante device with
    /// provisional name <see paramref="routingDevice"/> have their <see cref="DanteDeviceDriver.DanteRoutingDeviceHost"/> set to <see paramref="routingDevice"/>.</param>
    /// <remarks>This call does nothing if no <see cref="DanteDeviceDriver"/> exists that manages a Dante device with provisional name
    /// <see paramref="routingDevice"/>.</remarks>
    private void AssignRoutingDeviceToDrivers(RoutingDevice routingDevice)
    {
      // Several drivers may share one name, and each of them receives the same routing device.
      string _routingDeviceName = routingDevice.Names.ProvisionalName;
      DanteDeviceDriver[] _danteDeviceDriversWithMatchingRoutingDeviceName = GetDriversWithProvisionalName(_routingDeviceName);

      // An empty result only means no driver has integrated yet under this name.
      if(_danteDeviceDriversWithMatchingRoutingDeviceName.Length == 0)
      {
        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Found no existing drivers to assign {0} to.", _routingDeviceName);
        return;
      }

      foreach(DanteDeviceDriver danteDeviceDriver in _danteDeviceDriversWithMatchingRoutingDeviceName)
      {
        danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
        traceSource.TraceEvent(TraceEventType.Verbose, 0, "Assigned new Dante routing device [{0}] to existing driver [{1}].", routingDevice, danteDeviceDriver);
      }
    }

    /// <summary>
    /// Clears the <see cref="DanteDeviceDriver.DanteRoutingDeviceHost"/> of any <see cref="DanteDeviceDriver"/> the manages a device who's 
    /// host <see cref="RoutingDevice"/> is equal to <see paramref="routingDevice"/>.
    /// </summary>
    /// <param name="routingDevice">All the <see cref="DanteDeviceDriver"/> objects that manage a host <see cref="RoutingDevice"/> who's value 
    /// is <see paramref="routingDevice"/> have their <see cref="DanteDeviceDriver.DanteRoutingDeviceHost"/> set to <code>null</code>.</param>
    /// <remarks>This call does nothing if no <see cref="DanteDeviceDriver"/> exists that manages a device who's host <see cref="RoutingDevice"/>
    /// value is <see paramref="routingDevice"/>.</remarks>
    private void UnassignRoutingDevice(RoutingDevice routingDevice)
    {
      // GetDriversAssignedTo is lazy, but the filter reads the host's RoutingDevice rather than
      // membership, so setting it to null here does not change which drivers the loop visits.
      foreach(DanteDeviceDriver driver in GetDriversAssignedTo(routingDevice))
        driver.DanteRoutingDeviceHost.RoutingDevice = null;
    }

    /// <summary>
    /// Returns all <see cref="DanteDeviceDriver"/> objects that have the specified <see paramref="provisionalRoutingDeviceName"/> for their
    /// provisional routing device name.
    /// </summary>
    /// <param name="provisionalRoutingDeviceName">Name o fthe device the drivers have as their provisional routing device name.</param>
    /// <returns><see cref="DanteDeviceDriver"/> objects that have the specified <see paramref="provisionalRoutingDeviceName"/>
    /// for their provisional routing device name.</returns>
    /// <remarks>The returned drivers may not have their <see cref="DanteDeviceDriver.DanteRoutingDeviceHost"/> set to the 
    /// associated <see cref="RoutingDevice"/> at the time this method is called.  This method returns an empty array if no
    /// drivers have <see paramref="provisionalRoutingDeviceName"/> as their provisional routing device name.</remarks>
    private DanteDeviceDriver[] GetDriversWithProvisionalName(string provisionalRoutingDeviceName)
    {
      // Materialised into an array so the caller can test Length and loop over a fixed snapshot.
      return DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().
        Where(dd => dd.Name == provisionalRoutingDeviceName)
          .ToArray();
    }

    /// <summary>
    /// Returns all <see cref="DanteDeviceDriver"/> objects that have the specified <see paramref="routingDevice"/> for their
    /// <see cref="DanteRoutingDeviceHost.RoutingDevice"/>.
    /// </summary>
    /// <param name="routingDevice">Routing device assigned to the <see cref="DanteRoutingDeviceHost.RoutingDevice"/> of the
    /// returned drivers.</param>
    /// <returns><see cref="DanteDeviceDriver"/> objects that have the specified <see paramref="routingDevice"/>
    /// for their <see cref="DanteRoutingDeviceHost.RoutingDevice"/>.</returns>
    /// <remarks> This method returns an empty sequence if no
    /// drivers have <see paramref="routingDevice"/> as their <see cref="DanteRoutingDeviceHost.RoutingDevice"/>.</remarks>
    private System.Collections.Generic.IEnumerable<DanteDeviceDriver> GetDriversAssignedTo(RoutingDevice routingDevice)
    {
      // Compares by reference; a different RoutingDevice instance with the same name does not
      // match.
      return DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>()
        .Where(dd => dd.DanteRoutingDeviceHost.RoutingDevice == routingDevice);
    }

    #endregion Private Methods

    #region Device Builder Framework

    protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
    {
      // The base handling runs first so the driver is fully integrated before its routing host is
      // set.
      base.HandleDeviceIntegrated(danteDeviceDriver);
      AssignRoutingDeviceToDriver(danteDeviceDriver);
    }

    #endregion Device Builder Framework

    private void OnRoutingDeviceRegistered(object sender, RoutingDeviceEventArgs e)
    {
      AssignRoutingDeviceToDrivers(e.RoutingDevice);
    }

    private void OnRoutingDeviceDeregistered(object sender, RoutingDeviceEventArgs e)
    {
      UnassignRoutingDevice(e.RoutingDevice);
    }

    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner", SourceLevels.Information);

  }
}
