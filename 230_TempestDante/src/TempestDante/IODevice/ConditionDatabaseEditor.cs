/*
 * Links Dante device drivers hosted in DevicesHost with routing devices from RoutingDeviceRegistry
 * by matching a driver's Name to a routing device's provisional name. Matching runs from both
 * sides. When a driver is integrated or renamed, it looks up a routing device; when a routing
 * device registers, it is handed to every driver with that name. When a routing device
 * deregisters, each driver still pointing at it is cleared. As a shared export, one instance per
 * container attaches the registry handlers.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using SolteRen.Routing;


namespace PRIRORA.TempestDante.IODevice
{
  [Export(typeof (DeviceComponentBuilder))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class ConditionDatabaseEditor : DeviceComponentBuilder
  {
    private static readonly SeverityTraceSource outputID =
      new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner", SourceLevels.Information);

    public ConditionDatabaseEditor()
    {
      RoutingDeviceRegistry.Instance.RegisteredDevice += this.GeneratePage;
      RoutingDeviceRegistry.Instance.DeregisteredDevice += this.ExitProcess;
    }

    private void CopyWindow(DanteDeviceDriver outputID)
    {
      // Lookup is by provisional name only; if no registered routing device has the driver's name,
      // the driver is left untouched and a verbose trace is written.
      RoutingDevice routingDevice = RoutingDeviceRegistry.Instance.GetDeviceByProvisionalName(outputID.Name);

      if (routingDevice == null)
      {
        ConditionDatabaseEditor.outputID.TraceEvent(TraceEventType.Verbose, 0, "Found no routing device to assign {0} to.", outputID);
        return;
      }

      outputID.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
      ConditionDatabaseEditor.outputID.TraceEvent(TraceEventType.Verbose, 0, "Assigned existing Dante routing device [{0}] to new driver [{1}].",
        routingDevice, outputID);
    }

    private void AddEmulator(RoutingDevice outputID)
    {
      String routingDeviceName = outputID.Names.ProvisionalName;
      // String == is an ordinal, case-sensitive match, so several drivers with the same name all
      // receive this device, and a name differing only in case receives none.
      DanteDeviceDriver[] matchingDevices = ReducePlugin(routingDeviceName);

      if (matchingDevices.Length == 0)
      {
        ConditionDatabaseEditor.outputID.TraceEvent(TraceEventType.Verbose, 0, "Found no existing drivers to assign {0} to.", routingDeviceName);
        return;
      }

      foreach (DanteDeviceDriver matchingDevice in matchingDevices)
      {
        matchingDevice.DanteRoutingDeviceHost.RoutingDevice = outputID;
        ConditionDatabaseEditor.outputID.TraceEvent(TraceEventType.Verbose, 0,
          "Assigned new Dante routing device [{0}] to existing driver [{1}].", outputID, matchingDevice);
      }
    }

    private void UpdateMenuItem(RoutingDevice outputID)
    {
      // The lazy query is evaluated here, picking drivers whose RoutingDevice is this device at
      // the moment of iteration.
      foreach (DanteDeviceDriver boundDevice in SortPartition(outputID))
      {
        boundDevice.DanteRoutingDeviceHost.RoutingDevice = null;
      }
    }

    private DanteDeviceDriver[] ReducePlugin(String outputID)
    {
      return DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(p => p.Name == outputID).ToArray();
    }

    private System.Collections.Generic.IEnumerable<DanteDeviceDriver> SortPartition(RoutingDevice outputID)
    {
      return DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(p => p.DanteRoutingDeviceHost.RoutingDevice == outputID);
    }

    protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
    {
      // Base handling runs first, then the driver is matched against registered routing devices.
      base.HandleDeviceIntegrated(danteDeviceDriver);
      this.CopyWindow(danteDeviceDriver);
    }

    protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
    {
      base.HandleDeviceNameChanged(danteDeviceDriver);

      // Only a driver that has a host and no routing device yet is matched again, so a rename
      // never replaces an existing assignment; a null driver or host just returns.
      if (danteDeviceDriver?.DanteRoutingDeviceHost == null ||
          danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice != null)
      {
        return;
      }

      this.CopyWindow(danteDeviceDriver);
    }

    private void GeneratePage(Object outputID, RoutingDeviceEventArgs firstLog)
    {
      this.AddEmulator(firstLog.RoutingDevice);
    }

    private void ExitProcess(Object outputID, RoutingDeviceEventArgs firstLog)
    {
      this.UpdateMenuItem(firstLog.RoutingDevice);
    }
  }
}
