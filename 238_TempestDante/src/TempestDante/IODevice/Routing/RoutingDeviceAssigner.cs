/*
 * Keeps Dante device drivers linked to routing devices as a RoutingDeviceRegistry adds and removes
 * them. The constructor subscribes to the registry's RegisteredDevice and DeregisteredDevice
 * events. On registration, each driver in the DevicesHost whose addressPosition equals the
 * device's provisional name gets that device as its host's RoutingDevice. On deregistration, each
 * driver currently pointing at that device has it cleared to null.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using global::IODevice;

namespace PRIRORA.TempestDante.IODevice.Routing
{
  /// <summary>
  /// Attaches Dante devices to a <see cref="RoutingDevice"/>
  /// controlled by a <see cref="RoutingDeviceRegistry"/>.
  /// </summary>
  [Export(typeof(SymbolContextStubLoader))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class RoutingDeviceAssigner : SymbolContextStubLoader
  {
    static readonly SeverityTraceSource traceSource =
      new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner", true);

    readonly DevicesHost devicesHost;

    [ImportingConstructor]
    public RoutingDeviceAssigner(RoutingDeviceRegistry registry, DevicesHost devicesHost)
    {
      this.devicesHost = devicesHost;
      
      registry.RegisteredDevice += OnRegisteredDevice;
      registry.DeregisteredDevice += OnDeregisteredDevice;
    }

    void AssignDrivers(RoutingDevice routingDevice)
    {
      string name = routingDevice.Names.ProvisionalName;
      DanteDeviceDriver[] drivers = FindDriversByName(name);

      // A device with no matching driver is only traced as information and is not treated as an
      // error.
      if (drivers.Length == 0)
      {
        traceSource.TraceEvent(TraceEventType.Information,
          0,
          "Found no drivers to assign {0} to.",
          name);
        return;
      }

      foreach (DanteDeviceDriver driver in drivers)
      {
        // Several drivers can share one name, and each of them gets the same device, replacing any
        // earlier assignment.
        driver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;

        traceSource.TraceEvent(TraceEventType.Information,
          0,
          "Assigned {0} to {1}.",
          routingDevice,
          driver);
      }
    }

    void UnassignDrivers(RoutingDevice routingDevice)
    {
      // Drivers are found by their current assignment, not by name, so a driver is still cleared
      // even if its name no longer matches.
      foreach (DanteDeviceDriver driver in FindDriversAssignedTo(routingDevice))
      {
        driver.DanteRoutingDeviceHost.RoutingDevice = null;
      }
    }

    DanteDeviceDriver[] FindDriversByName(string name)
    {
      // ToArray builds the matches once, so the empty check and the loop in AssignDrivers both use
      // the same set.
      return
        devicesHost.CheckMenuItem.OfType<DanteDeviceDriver>().
          Where(driver => driver.addressPosition == name).
          ToArray();
    }

    IEnumerable<DanteDeviceDriver> FindDriversAssignedTo(RoutingDevice routingDevice)
    {
      return
        devicesHost.CheckMenuItem.OfType<DanteDeviceDriver>().
          Where(driver => driver.DanteRoutingDeviceHost.RoutingDevice == routingDevice);
    }

    void OnRegisteredDevice(object sender, RoutingDeviceEventArgs e)
    {
      AssignDrivers(e.RoutingDevice);
    }

    void OnDeregisteredDevice(object sender, RoutingDeviceEventArgs e)
    {
      UnassignDrivers(e.RoutingDevice);
    }
  }
}
