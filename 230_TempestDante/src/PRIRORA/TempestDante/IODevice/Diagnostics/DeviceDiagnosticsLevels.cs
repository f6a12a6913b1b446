/*
 * Adds and removes a diagnostics command level for each Dante device driver as devices join and
 * leave the hosted device collection. The constructor hooks the collection's integrated and
 * removed events. Each driver gets a level named "D" plus its index on the host, filled with name,
 * I/O and device-specific commands, and placed under the shared IODevice diagnostics level. Levels
 * are keyed by index, and a dictionary guarded by a lock stops a second level being added for the
 * same index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof (IServerBootstrapComponent))]
  internal sealed class DeviceDiagnosticsLevels : ServerBootstrapComponent
  {
    private readonly DiagnosticsCommands diagnosticsCommands;
    /// <summary>
    /// Keyed by the driver's IndexOnHost, so two drivers at the same index share one entry; this
    /// dictionary also serves as the lock.
    /// </summary>
    private readonly Dictionary<int, CmdLevel> deviceLevels = new Dictionary<int, CmdLevel>();

    [ImportingConstructor]
    private DeviceDiagnosticsLevels(DiagnosticsCommands diagnosticsCommands)
    {
      this.diagnosticsCommands = diagnosticsCommands;
      DeviceCollection hostedDevices = PRIRORA.TempestDante.IODevice.DanteDevicesHost.Instance.HostedDevices;
      hostedDevices.HostedDeviceIntegrated += new EventHandler<DeviceEventArgs>(this.OnHostedDeviceIntegrated);
      hostedDevices.RemovedDevice += new EventHandler<DeviceEventArgs>(this.OnDeviceRemoved);
    }

    /// <summary>
    /// Returns false without changes if the index already has a level; for example, a driver at
    /// index 3 adds level "D3" once, and a second call returns false.
    /// </summary>
    public bool AddDeviceLevel(PRIRORA.TempestDante.IODevice.DanteDeviceDriver deviceDriver)
    {
      PriroraAssert.Assert(deviceDriver != null);
      ushort indexOnHost = deviceDriver.IndexOnHost;
      lock (this.deviceLevels)
      {
        if (this.deviceLevels.ContainsKey((int) indexOnHost))
          return false;
        CmdLevel deviceLevel = DeviceDiagnosticsLevels.CreateLevel((int) indexOnHost);
        DeviceDiagnosticsLevels.AddCommands(deviceLevel, deviceDriver);
        this.deviceLevels[(int) indexOnHost] = deviceLevel;
        this.diagnosticsCommands.Level.AddCmd((CmdBase) deviceLevel);
      }
      return true;
    }

    /// <summary>
    /// Returns false if no level exists for the driver's index. Otherwise the level leaves the
    /// parent before the dictionary entry is removed.
    /// </summary>
    public bool RemoveDeviceLevel(PRIRORA.TempestDante.IODevice.DanteDeviceDriver deviceDriver)
    {
      PriroraAssert.Assert(deviceDriver != null);
      ushort indexOnHost = deviceDriver.IndexOnHost;
      lock (this.deviceLevels)
      {
        CmdLevel deviceLevel;
        if (!this.deviceLevels.TryGetValue((int) indexOnHost, out deviceLevel))
          return false;
        this.diagnosticsCommands.Level.RemoveCmd((CmdBase) deviceLevel);
        this.deviceLevels.Remove((int) indexOnHost);
      }
      return true;
    }

    private static string LevelName(int index)
    {
      // Invariant culture keeps the digits of the level name the same on every machine.
      return "D" + index.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
    }

    private static string LevelDescription(int index)
    {
      return string.Format("Diagnostics for the device at index {0}.", index);
    }

    private static CmdLevel CreateLevel(int index)
    {
      return new CmdLevel(DeviceDiagnosticsLevels.LevelName(index), DeviceDiagnosticsLevels.LevelDescription(index));
    }

    private static void AddCommands(CmdLevel cmdLevel, PRIRORA.TempestDante.IODevice.DanteDeviceDriver deviceDriver)
    {
      PriroraAssert.Assert(cmdLevel != null, "cmdLevel != null");
      PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");
      // These command objects are created with the level and are not stored here.
      new IndexedDeviceNameCommand(deviceDriver.Host, (int) deviceDriver.IndexOnHost, cmdLevel);
      new IndexedDeviceIoSubmitNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);
      ((IHasDeviceIO) deviceDriver).AddCommands(cmdLevel);
      // Drivers that are also serial devices get an extra child level of serial connection
      // commands.
      if (deviceDriver is StoreServiceDirectoryManager serialDevice) cmdLevel.AddCmd(new SerialConnectionCommandsPluginContainer(serialDevice).CmdLevel);
    }

    private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e)
    {
      // Events for drivers that are not Dante drivers are ignored.
      PRIRORA.TempestDante.IODevice.DanteDeviceDriver deviceDriver = e.DeviceDriver as PRIRORA.TempestDante.IODevice.DanteDeviceDriver;
      if (deviceDriver != null)
        this.AddDeviceLevel(deviceDriver);
    }

    private void OnDeviceRemoved(object sender, DeviceEventArgs e)
    {
      PRIRORA.TempestDante.IODevice.DanteDeviceDriver deviceDriver = e.DeviceDriver as PRIRORA.TempestDante.IODevice.DanteDeviceDriver;
      if (deviceDriver != null)
        this.RemoveDeviceLevel(deviceDriver);
    }
  }
}
