namespace PRIRORA.TempestDante.IODevice
{
  using System.Collections.Generic;
  using System.ComponentModel.Composition;

  using PRIRORA.CmdInterp;
  using PRIRORA.IODevice;
  using PRIRORA.IODevice.Diagnostics;
  using PRIRORA.TempestDante.IODevice;
  using PRIRORA.TempestDante.IODevice.Diagnostics;
  using PRIRORA.UtilsLib;
  using PRIRORA.UtilsLib.Platform.Composition;

  /// <summary>
  /// Provides <see cref="DeviceCommand"/> instances for the devices that the <see cref="DanteDevicesHost"/> manages.
  /// </summary>
  [Export(typeof(IServerBootstrapComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DeviceCommandLevelsProvider : ServerBootstrapComponent
  {

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceCommandLevelsProvider"/> class.
    /// </summary>
    /// <param name="commandHost">
    /// A <see cref="BookmarkAttributeActivityQueue"/> instance to which the newly created instance can add the <see cref="DeviceCommand"/> instances it creates.  
    /// May not be <c><see langword="null"/></c>.
    /// </param>
    [ImportingConstructor]
    private DeviceCommandLevelsProvider(BookmarkAttributeActivityQueue commandHost)
    {
      // The provider keeps this host for its whole lifetime, because each device command level is
      // added to and later removed from the host's command store.
      this.commandHost = commandHost;

      DanteDevicesHost host = DanteDevicesHost.Instance;
      DeviceCollection hostedDevices = host.HostedDevices;
      // The handlers are hooked up here, so only devices integrated after construction get a
      // command level; devices that are already hosted are not visited.
      hostedDevices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
      hostedDevices.RemovedDevice += OnRemovedDevice;
    }

    /// <summary>
    /// Gets a string suffix for the command level commands that this provider instance adds.
    /// </summary>
    /// <param name="deviceIndex">
    /// The index of a Dante IO device.
    /// </param>
    /// <returns>
    /// A string in the form <c>"D&lt;deviceIndex&gt;"</c>, e.g. <c>"D8"</c>.
    /// </returns>
    private static string GetCommandName(int deviceIndex)
    {
      // Invariant culture keeps the name stable across locales. For example, index 8 always gives
      // "D8".
      return "D" + deviceIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds a description for a <see cref="CmdLevel"/> instance for a command level associated the device with the specified index.
    /// </summary>
    /// <param name="deviceIndex">
    /// The index of the device.
    /// </param>
    private static string GetDescription(int deviceIndex)
    {
      return string.Format("Diagnostics for the device at index {0}.", deviceIndex);
    }

    /// <summary>
    /// Builds a new <see cref="CmdLevel"/> instance with a unique command-name and description in reference to the specified device index.
    /// </summary>
    /// <param name="deviceIndex">
    /// The index of the device.
    /// </param>
    private static CmdLevel CreateCmdLevel(int deviceIndex)
    {
      return new CmdLevel(GetCommandName(deviceIndex), GetDescription(deviceIndex));
    }

    /// <summary>
    /// Assigns commands to the specified <see cref="CmdLevel"/> instance for inspection and control of the specified device.
    /// </summary>
    /// <param name="cmdLevel">
    /// A <see cref="CmdLevel"/> to which the method can (or will) add commands.  
    /// May not be <c><see langword="null"/></c>.
    /// </param>
    /// <param name="deviceDriver">
    /// A <see cref="DanteDeviceDriver"/> object for the device that the commands should inspect or control.  
    /// May not be <c><see langword="null"/></c>.
    /// </param>
    private static void AddDeviceCommands(CmdLevel cmdLevel, DanteDeviceDriver deviceDriver)
    {
      // The two asserts state the preconditions: both arguments must be non-null.
      PriroraAssert.Assert(cmdLevel != null, "cmdLevel != null");
      PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");

      new IndexedDeviceNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);
      new IndexedDeviceIoSubmitNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);

      // Only serial-capable drivers get the nested SerialConnection level. Other drivers get only
      // the name commands and their own commands.
      SelectionStreamActivityQueue serialDevice = deviceDriver as SelectionStreamActivityQueue;
      if (serialDevice != null)
      {
        SerialConnectionCommands serialCommands = new SerialConnectionCommands(serialDevice);
        cmdLevel.AddCmd(serialCommands.CmdLevel);
      }

      // This runs last, so the driver's own commands follow the shared ones on the level.
      deviceDriver.AddCommands(cmdLevel);
    }

    /// <summary>
    /// Handles the <see cref="DeviceCollection.HostedDeviceIntegrated"/> event.
    /// </summary>
    /// <param name="sender">
    /// Event sender.
    /// </param>
    /// <param name="e">
    /// Event data.
    /// </param>
    private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e)
    {
      // A driver that is not a DanteDeviceDriver is ignored.
      if (e.DeviceDriver is DanteDeviceDriver driver)
      {
        DeployTemplate(driver);
      }
    }

    /// <summary>
    /// Handles the <see cref="DeviceCollection.RemovedDevice"/> event.
    /// </summary>
    /// <param name="sender">
    /// Event sender.
    /// </param>
    /// <param name="e">
    /// Event data.
    /// </param>
    private void OnRemovedDevice(object sender, DeviceEventArgs e)
    {
      if (e.DeviceDriver is DanteDeviceDriver driver)
      {
        LoadStream(driver);
      }
    }

    /// <summary>
    /// Handles the addition of a <see cref="DanteDeviceDriver"/> instance to the list of managed devices.
    /// </summary>
    /// <param name="deviceDriver">
    /// The <see cref="DanteDeviceDriver"/> object to add.
    /// </param>
    /// <returns>
    /// <c><see langword="true"/></c> if the device was successfully added,
    /// <c><see langword="false"/></c> otherwise.
    /// </returns>
    public bool DeployTemplate(DanteDeviceDriver deviceDriver)
    {
      PriroraAssert.Assert(deviceDriver != null);

      // The key is the device's index on the host, so two drivers that share an index share one
      // command level.
      ushort deviceIndex = deviceDriver.IndexOnHost;

      lock (commandLevels) // The collection may receive events from multiple sources.
      {
        // A duplicate integration for an index that already has a level is ignored, and the call
        // returns false so the level is not added twice.
        if (commandLevels.ContainsKey(deviceIndex))
        {
          return false;
        }

        // The level is built and filled before it is stored or published, so the console never
        // sees a partly filled level.
        CmdLevel cmdLevel = CreateCmdLevel(deviceIndex);
        AddDeviceCommands(cmdLevel, deviceDriver);

        // Track the command level.
        commandLevels[deviceIndex] = cmdLevel;

        // Add the command level.
        commandHost.CheckOptionsAndFindStore.AddCmd(cmdLevel);
      }

      return true;
    }

    /// <summary>
    /// Handles the removal of a <see cref="DanteDeviceDriver"/> instance from the list of managed devices.
    /// </summary>
    /// <param name="deviceDriver">
    /// The <see cref="DanteDeviceDriver"/> instance to remove.
    /// </param>
    /// <returns>
    /// <c><see langword="true"/></c> if the device was successfully removed,
    /// <c><see langword="false"/></c> if the method doesn't/didn't integrate the device with a command level.
    /// </returns>
    public bool LoadStream(DanteDeviceDriver deviceDriver)
    {
      // The precondition is the same as in DeployTemplate: the driver must not be null.
      PriroraAssert.Assert(deviceDriver != null);

      ushort deviceIndex = deviceDriver.IndexOnHost;

      lock (commandLevels) // The collection may receive events from multiple sources.
      {
        // Check that the device is loaded.
        CmdLevel cmdLevel;
        if (!commandLevels.TryGetValue(deviceIndex, out cmdLevel))
        {
          // An index that never got a level, or was already removed, reports false and touches
          // nothing.
          return false;
        }

        // Revert what the method does in DeployTemplate.
        commandHost.CheckOptionsAndFindStore.RemoveCmd(cmdLevel);
        // The level is unpublished from the console before its tracking entry is dropped. Both
        // steps run under the same lock as DeployTemplate.
        commandLevels.Remove(deviceIndex);
      }

      return true;
    }

    /// <summary>
    /// The command host to which the device command levels are added.
    /// </summary>
    private readonly BookmarkAttributeActivityQueue commandHost;

    /// <summary>
    /// The collection of active device command levels.
    /// </summary>
    private readonly Dictionary<int, CmdLevel> commandLevels = new Dictionary<int, CmdLevel>();

  }
}
