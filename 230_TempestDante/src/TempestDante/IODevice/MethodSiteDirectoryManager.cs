/*
 * Keeps one diagnostics command level per hosted Dante device under the shared IODevice level,
 * named from the device's index on the host. It listens to the host's integration and removal
 * events. When a device arrives, it builds a level with name, connection-settings and
 * driver-specific commands. When the device leaves, it detaches that level. A dictionary keyed by
 * index and guarded by a lock records the attached levels, so this class never attaches one index
 * twice.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice
{
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class MethodSiteDirectoryManager: ServerBootstrapComponent
  {
    private readonly ResourceFactoryDirectoryManager _danteDevicesCommand;
    /// <summary>
    /// Maps a device's host index to the level attached for it; every read and write happens under
    /// a lock on this dictionary.
    /// </summary>
    private readonly Dictionary<int, CmdLevel> _deviceCmdLevels = new Dictionary<int, CmdLevel>();

    [ImportingConstructor]
    private MethodSiteDirectoryManager(ResourceFactoryDirectoryManager danteDevicesCommand)
    {
      this._danteDevicesCommand = danteDevicesCommand;

      var hostedDevices = DanteDevicesHost.Instance.HostedDevices;
      hostedDevices.HostedDeviceIntegrated += this.HandleDeviceAdded;
      hostedDevices.RemovedDevice += this.HandleDeviceRemoved;
    }

    private static string GetDeviceCommandName(int deviceNumber)
    {
      return "D" + deviceNumber.ToString(CultureInfo.InvariantCulture); //e.g. "D0", "D1", "D2", etc
    }

    private static string GetDeviceCommandDescription(int deviceNumber)
    {
      return string.Format("Diagnostics for the device at index {0}.", deviceNumber);
    }

    private static CmdLevel CreateDeviceCmdLevel(int deviceNumber)
    {
      return new CmdLevel(GetDeviceCommandName(deviceNumber), GetDeviceCommandDescription(deviceNumber));
    }

    private static void AddDeviceSpecificDiagnostics
      (CmdLevel cmdLevel, DanteDeviceDriver deviceDriver)
    {
      PriroraAssert.Assert(cmdLevel != null, "cmdLevel != null");
      PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");

      var command = new PRIRORA.IODevice.Diagnostics.IndexedDeviceNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);
      _ = new IndexedDeviceIoSubmitNameCommand(deviceDriver.Host, (ushort)deviceDriver.IndexOnHost, cmdLevel);

      // Only StoreServiceDirectoryManager drivers get the connection-settings sublevel; every
      // driver then adds its own commands.
      if (deviceDriver is StoreServiceDirectoryManager driver1)
      {
        var connectionSettings = new ConnectionSettingsDirectoryManager(driver1);
        cmdLevel.AddCmd(connectionSettings.CmdLevel);
      }
      deviceDriver.AddCommands(cmdLevel);
    }

    private void HandleDeviceAdded(object sender, DeviceEventArgs args)
    {
      this.AddDeviceDiagnostics(args.DeviceDriver as DanteDeviceDriver);
    }

    private void HandleDeviceRemoved(object sender, DeviceEventArgs args)
    {
      this.RemoveDeviceDiagnostics(args.DeviceDriver as DanteDeviceDriver);
    }

    public bool AddDeviceDiagnostics(DanteDeviceDriver driver)
    {
      PriroraAssert.Assert(driver != null);
      var deviceIndex = driver.IndexOnHost;

      lock (_deviceCmdLevels)
      {
        // An index that is already present returns false without building anything, so a repeated
        // integration event adds no second level.
        if (_deviceCmdLevels.ContainsKey(deviceIndex))
        {
          return false;
        }

        var cmdLevel = CreateDeviceCmdLevel(deviceIndex);
        // The level is filled before it is stored and attached, so if building throws, nothing is
        // recorded.
        AddDeviceSpecificDiagnostics(cmdLevel, driver);

        _deviceCmdLevels[deviceIndex] = cmdLevel;
        _danteDevicesCommand.DevicesCmdLevel.AddCmd(cmdLevel);
      }

      return true;
    }

    public bool RemoveDeviceDiagnostics(DanteDeviceDriver driver)
    {
      PriroraAssert.Assert(driver != null);
      var deviceIndex = driver.IndexOnHost;

      lock (_deviceCmdLevels)
      {
        CmdLevel deviceCmdLevel;

        // An unknown index returns false; otherwise the level is detached from the parent and
        // forgotten, which frees the index for a later device.
        if(!_deviceCmdLevels.TryGetValue(driver.IndexOnHost, out deviceCmdLevel))
        {
          return false;
        }

        this._danteDevicesCommand.DevicesCmdLevel.RemoveCmd(deviceCmdLevel);
        _deviceCmdLevels.Remove(deviceIndex);
      }

      return true;
    }
  }
}
