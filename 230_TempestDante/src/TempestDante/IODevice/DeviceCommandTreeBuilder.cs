using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// MEF component that builds diagnostic command trees for <see cref="DanteDeviceDriver"/> instances.
    /// </summary>
    /// <remarks>
    /// A top-level command container is built for each integrated device and holds that device's commands;
    /// it is removed again when the device is removed.
    /// </remarks>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceCommandTreeBuilder : ServerBootstrapComponent
    {
        /// <summary>
        /// Subscribes to device integration and removal for the lifetime of this shared component;
        /// there is no matching unsubscribe, so the handlers stay attached to the host's device
        /// collection.
        /// </summary>
        [ImportingConstructor]
        private DeviceCommandTreeBuilder(ViewTreeMethodTree tree)
        {
            testingTree = tree;

            // Devices integrated before this constructor runs raise no event here, so they get no
            // command tree unless AddDeviceCommands is called for them.
            var devices = DevicesHost.Instance.HostedDevices;
            devices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
            devices.RemovedDevice += OnRemovedDevice;
        }

        /// <summary>
        /// Generate the top-level command name based on the device index.
        /// </summary>
        private static string GetCommandName(int deviceIndex) =>
            "D" + deviceIndex.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Generate command description text based on a device's index.
        /// </summary>
        private static string GetCommandDescription(int deviceIndex) =>
            $"Diagnostics for the device at index {deviceIndex}.";

        /// <summary>
        /// Built a new top-level command container for the device.
        /// </summary>
        private static CmdLevel CreateDeviceCmdLevel(int deviceIndex) => 
            new CmdLevel(GetCommandName(deviceIndex), GetCommandDescription(deviceIndex));

        /// <summary>
        /// Assembles a tree of commands accessible by typing the device index.
        /// </summary>
        /// <param name="cmdLevel">The resulting container command, under which the tree of commands will be added.</param>
        /// <param name="deviceDriver">The IO driver, which may provide top-level IO configuration and device-specific configuration.</param>
        private static void BuildDeviceCommands(CmdLevel cmdLevel, DanteDeviceDriver deviceDriver)
        {
            // Both arguments are dereferenced below, so a null would fail on the first command
            // constructor.
            PriroraAssert.Assert(cmdLevel != null, "cmdLevel != null");
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");

            // Add devices commands
            new IndexedDeviceNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);
            // These command constructors take cmdLevel and are not stored, so each is expected to
            // attach itself to the container.
            new IndexedDeviceIoSubmitNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);

            // Add SerialConnection plugin commands
            if(deviceDriver is TextFileMethodTree serialConnectionDriver) {
                // Only drivers that are also TextFileMethodTree get the nested SerialConnection
                // container.
                var serialConnectionCommandScope = new SerialConnectionCommandsPluginContainer(serialConnectionDriver);
                cmdLevel.AddCmd(serialConnectionCommandScope.CmdLevel);
            }

            // Driver-specific commands are added last, after the shared device and serial
            // commands.
            deviceDriver.AddCommands(cmdLevel);
        }
        
        /// <summary>Event handler that builds command containers for added devices (which passed Integration) and adds them to the testing tree.</summary>
        private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e) {
            if(e.DeviceDriver is DanteDeviceDriver danteDriver) {
                AddDeviceCommands(danteDriver);
            }
        }
        /// <summary>Event handler that tears down and removes command containers for removed devices from the testing tree.</summary>
        private void OnRemovedDevice(object sender, DeviceEventArgs e) {
            if(e.DeviceDriver is DanteDeviceDriver danteDriver) {
                RemoveDeviceCommands(danteDriver);
            }
        }

        /// <summary>Adds commands for a device driver to the testing tree.</summary>
        /// <param name="deviceDriver">The device driver whose commands will be added.</param>
        /// <returns><em>true</em> if the device driver's commands could be added, otherwise <em>false</em>.</returns>
        public bool AddDeviceCommands(DanteDeviceDriver deviceDriver)
        {
            // The handlers pass only DanteDeviceDriver instances, so a null can arrive here only
            // from a direct caller.
            PriroraAssert.Assert(deviceDriver != null);

            var deviceIndex = deviceDriver.IndexOnHost;
            // Keyed by IndexOnHost, so a second driver reporting the same index is refused and the
            // first one's commands stay in place.
            lock(deviceCmdLevels) {
                if(deviceCmdLevels.ContainsKey(deviceIndex)) {
                    return false;
                }
                // The tree is fully built before it is published to the testing tree, so the
                // container is never visible half-populated.
                var cmdLevel = CreateDeviceCmdLevel(deviceIndex);
                BuildDeviceCommands(cmdLevel, deviceDriver);
                deviceCmdLevels[deviceIndex] = cmdLevel;
                testingTree.GenerateResource.AddCmd(cmdLevel);
            }
            return true;
        }

        /// <summary>Removes commands for a device driver from the testing tree.</summary>
        /// <param name="deviceDriver">The device driver to remove.</param>
        /// <returns><em>true</em> if the device driver's commands were removed.</returns>
        public bool RemoveDeviceCommands(DanteDeviceDriver deviceDriver)
        {
            // The handlers pass only DanteDeviceDriver instances; a null comes only from a direct caller.
            PriroraAssert.Assert(deviceDriver != null);

            var deviceIndex = deviceDriver.IndexOnHost;
            lock(deviceCmdLevels) {
                // Returns false when no container was ever added for this index, for example after
                // a refused duplicate.
                if(!deviceCmdLevels.TryGetValue(deviceIndex, out CmdLevel cmdLevel)) {
                    return false;
                }

                // Removal goes by index alone, so it removes whatever container holds the index,
                // even one built for a different driver object.
                testingTree.GenerateResource.RemoveCmd(cmdLevel);
                deviceCmdLevels.Remove(deviceIndex);
            }
            return true;
        }

        private readonly ViewTreeMethodTree testingTree;
        private readonly Dictionary<int, CmdLevel> deviceCmdLevels = new Dictionary<int, CmdLevel>();
    }
}
