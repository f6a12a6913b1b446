/*
 * Connects the keepalive server of a connection client to the local device drivers and the local
 * network adapters. When the client is supplied, adapters whose connection names match the
 * configured interfaces are hooked for IP changes, and the server is adopted. Adopting the server
 * subscribes to its device status events and reports whether any hooked adapter has IP enabled;
 * each later IP change repeats that report. Callers start and stop monitoring per driver, and stop
 * only when no other driver shares the name. Status events are copied onto every driver with that
 * name and passed to the device factory.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
  internal sealed class DevicesKeepaliveConfig : StubTokenGroupAttribute
  {
    private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.DevicesKeepaliveConfig", SourceLevels.Information);
    private KeepaliveServer keepaliveServer;
    /// <summary>
    /// Adapters whose IpSettingsChanged event is already hooked; this guards against hooking twice
    /// on repeated client calls. It also serves as the lock for the adapter scan and the
    /// availability check.
    /// </summary>
    private readonly HashSet<NetAdapterId> registeredAdapters = new HashSet<NetAdapterId>();

    /// <summary>
    /// Assigning the same instance does nothing, which keeps the status handler from being attached
    /// twice. Otherwise the handler moves from the old server to the new one, and availability is
    /// pushed to the new server; when the new value is null that push is skipped.
    /// </summary>
    private KeepaliveServer CurrentKeepaliveServer
    {
      get
      {
        return this.keepaliveServer;
      }
      set
      {
        if (object.ReferenceEquals((object) this.keepaliveServer, (object) value))
          return;
        if (this.keepaliveServer != null)
          this.keepaliveServer.DeviceStatusUpdated -= new EventHandler<DeviceStatusEventArgs>(this.OnDeviceStatusUpdated);
        this.keepaliveServer = value;
        if (this.keepaliveServer != null)
          this.keepaliveServer.DeviceStatusUpdated += new EventHandler<DeviceStatusEventArgs>(this.OnDeviceStatusUpdated);
        this.UpdateNetworkAvailability();
      }
    }

    /// <summary>
    /// Rebuilt on every read from all drivers, so it reflects the current lookup; drivers that
    /// share a name give one entry.
    /// </summary>
    private HashSet<string> KnownDeviceNames
    {
      get
      {
        return new HashSet<string>(PRIRORA.TempestDante.IODevice.DeviceDriverLookup.Instance.AllDevices.Select<PRIRORA.TempestDante.IODevice.DanteDeviceDriver, string>(deviceDriver => deviceDriver.Name).Distinct<string>());
      }
    }

    /// <summary>
    /// A null driver or a missing server only logs an error and leaves the driver unchanged.
    /// </summary>
    public void StartKeepalive(PRIRORA.TempestDante.IODevice.DanteDeviceDriver deviceDriver)
    {
      if (deviceDriver == null)
      {
        DevicesKeepaliveConfig.trace.TraceEvent(TraceEventType.Error, 0, "Device Driver is null.", new object[0]);
      }
      else
      {
        DevicesKeepaliveConfig.trace.TraceEvent(TraceEventType.Verbose, 0, "Starting Keepalive for device ({0})", new object[1]
        {
          (object) deviceDriver.Name
        });
        string deviceName = deviceDriver.Name;
        if (this.CurrentKeepaliveServer == null)
        {
          DevicesKeepaliveConfig.trace.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is null.", new object[0]);
        }
        else
        {
          if (this.CurrentKeepaliveServer.IsMonitoringDevice(deviceName))
          {
            DevicesKeepaliveConfig.trace.TraceEvent(TraceEventType.Verbose, 0, "Keepalive is already started, so finding out the current state of the device.", new object[0]);
            // If the device is already monitored, the driver takes the server's current status; a
            // null status is stored as Unknown.
            deviceDriver.DeviceNetworkStatus = this.CurrentKeepaliveServer.GetDeviceNetworkStatus(deviceName) ?? DeviceNetworkStatus.Unknown;
          }
          else
          {
            // On a successful start, the method returns without touching the driver's status. Only
            // a failed start forces the status to Unknown.
            if (this.CurrentKeepaliveServer.StartMonitoringDevice(deviceName))
              return;
            DevicesKeepaliveConfig.trace.TraceEvent(TraceEventType.Error, 0, "Failed to start keep-alive for Dante device \"{0}\".", new object[1]
            {
              (object) deviceName
            });
            deviceDriver.DeviceNetworkStatus = DeviceNetworkStatus.Unknown;
          }
        }
      }
    }

    public void StopKeepalive(PRIRORA.TempestDante.IODevice.DanteDeviceDriver deviceDriver)
    {
      PriroraAssert.Assert(deviceDriver != null);
      string name = deviceDriver.Name;
      // Several drivers can carry the same device name. Monitoring stops only if no driver other
      // than this one has that name; for example, with two drivers named "X", stopping one of them
      // keeps the keepalive running for the other.
      if (PRIRORA.TempestDante.IODevice.DeviceDriverLookup.Instance.GetDeviceDrivers(name, false).Except<PRIRORA.TempestDante.IODevice.DanteDeviceDriver>((IEnumerable<PRIRORA.TempestDante.IODevice.DanteDeviceDriver>) new PRIRORA.TempestDante.IODevice.DanteDeviceDriver[1]
      {
        deviceDriver
      }).Any<PRIRORA.TempestDante.IODevice.DanteDeviceDriver>())
        return;
      this.StopMonitoring(name);
    }

    public void StopUnknownKeepalives()
    {
      // Without a server nothing is monitored, so there is nothing to stop.
      if (this.keepaliveServer == null)
        return;
      HashSet<string> knownDeviceNames = this.KnownDeviceNames;
      foreach (string deviceName in this.keepaliveServer.DeviceNames.Where<string>(name => !knownDeviceNames.Contains(name)))
        this.StopMonitoring(deviceName);
    }

    void StubTokenGroupAttribute.ViewPath(PRIRORA.DanteDotNet.ConMon.Client client)
    {
      // Adapters are registered before the server is set so that the availability push made by the
      // setter already sees them. A null client clears the server and unhooks its status handler.
      this.RegisterForAdapterEvents();
      this.CurrentKeepaliveServer = client?.KeepaliveServer;
    }

    private void RegisterForAdapterEvents()
    {
      if (PRIRORA.TempestDante.NetworkConfig.NicsSelectionInitialiser.Instance.ConfiguredInterfaces == null)
      {
        // Logged as an error only when running on a console; otherwise it is verbose.
        TraceEventType eventType = ProcessUtil.IsOnAConsole ? TraceEventType.Error : TraceEventType.Verbose;
        DevicesKeepaliveConfig.trace.TraceEvent(eventType, 0, "No configured network interfaces on which to register for events.", new object[0]);
      }
      else
      {
        lock (this.registeredAdapters)
        {
          bool flag = false;
          foreach (KeyValuePair<NetworkId, ManagerInterface> configuredInterface in PRIRORA.TempestDante.NetworkConfig.NicsSelectionInitialiser.Instance.ConfiguredInterfaces)
          {
            string name = configuredInterface.Value.Name;
            // Every adapter id is checked against each configured interface by exact
            // connection-name match. Ids already registered are skipped, so running this again
            // hooks only new matches.
            foreach (NetAdapterId adapterId in Enum.GetValues(typeof (NetAdapterId)))
            {
              if (!this.registeredAdapters.Contains(adapterId))
              {
                AdapterConfig adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId);
                if (adapterConfig != null && adapterConfig.ConnectionName.Equals(name))
                {
                  this.registeredAdapters.Add(adapterId);
                  adapterConfig.IpSettingsChanged += new EventHandler<IpSettingsChangeEventArgs>(this.OnIpSettingsChanged);
                  flag = true;
                }
              }
            }
          }
          // The flag is set only for adapters registered during this call.
          if (flag)
            return;
          DevicesKeepaliveConfig.trace.TraceEvent(TraceEventType.Error, 0, "Unable to register for events on any configured network interface.", new object[0]);
        }
      }
    }

    /// <summary>
    /// Reports availability as true when at least one registered adapter has IpEnabled set to true.
    /// A missing adapter config or a null IpEnabled counts as unavailable; for example, one adapter
    /// with false and one with null gives false. The scan stops at the first true.
    /// </summary>
    private void UpdateNetworkAvailability()
    {
      bool flag = false;
      lock (this.registeredAdapters)
      {
        foreach (NetAdapterId id in this.registeredAdapters)
        {
          bool? ipEnabled = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(id)?.CurrentIpSettings.IpEnabled;
          if (ipEnabled.HasValue)
          {
            bool? nullable = ipEnabled;
            bool flag2 = true;
            if (nullable.GetValueOrDefault() == flag2 & nullable.HasValue)
            {
              flag = true;
              break;
            }
          }
        }
      }
      // The server is told outside the lock; with no server, nothing is reported.
      this.CurrentKeepaliveServer?.InformDanteNetworkConnectionAvailable(flag);
    }

    private void OnDeviceStatusUpdated(object sender, DeviceStatusEventArgs e)
    {
      PriroraAssert.Assert(e.DeviceName != null);
      // If no driver has this name, the device factory is not told either.
      PRIRORA.TempestDante.IODevice.DanteDeviceDriver[] deviceDrivers = PRIRORA.TempestDante.IODevice.DeviceDriverLookup.Instance.GetDeviceDrivers(e.DeviceName, false);
      if (deviceDrivers.Length == 0)
        return;
      // Every driver that shares the name gets the same status.
      foreach (PRIRORA.TempestDante.IODevice.DanteDeviceDriver driver in deviceDrivers)
        driver.DeviceNetworkStatus = e.Status;
      ProcessorProvider.Instance.Processor.DeviceFactory?.HandleDeviceStatusUpdated(e);
    }

    private void StopMonitoring(string deviceName)
    {
      PriroraAssert.Assert(deviceName != null);
      if (this.CurrentKeepaliveServer == null)
      {
        DevicesKeepaliveConfig.trace.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is null.", new object[0]);
        return;
      }
      // A failed stop is logged as a warning, not an error, and nothing else changes.
      if (this.CurrentKeepaliveServer.StopMonitoringDevice(deviceName))
        return;
      DevicesKeepaliveConfig.trace.TraceEvent(TraceEventType.Warning, 0, "Failed to stop keep-alive for Dante device \"{0}\".", new object[1]
      {
        (object) deviceName
      });
    }

    private void OnIpSettingsChanged(object sender, IpSettingsChangeEventArgs e)
    {
      this.UpdateNetworkAvailability();
    }
  }
}
