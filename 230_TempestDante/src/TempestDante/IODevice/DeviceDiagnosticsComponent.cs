using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     A composition component for diagnosing Dante devices by adding diagnostics for each hosted device as it is
    ///     integrated, and removing them when it is removed.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeviceDiagnosticsComponent : ServerBootstrapComponent
    {
        /// <summary>
        ///     General diagnostics.
        /// </summary>
        private readonly TextFileDictionaryDriveConverter generalDiagnostics;

        /// <summary>
        ///     Holds onto root commands that have been adding to the diagnostic hierarchy.
        /// </summary>
        private readonly Dictionary<int, CmdLevel> deviceCommandLevels = new Dictionary<int, CmdLevel>();

        /// <summary>
        ///     Return a new instance of <see cref="DeviceDiagnosticsComponent" />.
        /// </summary>
        /// <param name="diagnostics">General diagnostics.</param>
        [ImportingConstructor]
        private DeviceDiagnosticsComponent(TextFileDictionaryDriveConverter diagnostics)
        {
            // The import is kept so the device handlers can reach the general diagnostics root
            // later, after construction.
            generalDiagnostics = diagnostics;

            var devices = DanteDevicesHost.Instance.HostedDevices;
            // Handlers are attached once for the life of this shared part; they are never
            // detached, so the host keeps this component alive.
            devices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
            devices.RemovedDevice += OnRemovedDevice;
        }

        /// <summary>
        /// Index 3 gives "D3"; invariant culture keeps the name free of locale digit formatting so
        /// it can be typed the same everywhere.
        /// </summary>
        private static string BuildCommandName(int index)
        {
            return "D" + index.ToString(CultureInfo.InvariantCulture);
        }

        private static string BuildCommandDescription(int index)
        {
            return string.Format(@"Diagnostics for the device at index {0}.", index);
        }

        /// <summary>
        /// One command level per host index; the index is also the key in the command level
        /// dictionary.
        /// </summary>
        private static CmdLevel BuildCommandLevel(int index)
        {
            return new CmdLevel(BuildCommandName(index), BuildCommandDescription(index));
        }

        /// <summary>
        ///     Append diagnostics to the appropriate branch.
        /// </summary>
        /// <param name="cmdLevel">The root command corresponding the Dante device being diagnosed.</param>
        /// <param name="deviceDriver">The diagnostic device.</param>
        private static void AddDeviceCommands(CmdLevel cmdLevel, DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(cmdLevel != null, @"cmdLevel != null");
            PriroraAssert.Assert(deviceDriver != null, @"deviceDriver != null");

            // These command objects are not kept; their constructors are expected to attach
            // themselves to the given level.
            new IndexedDeviceNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);
            new IndexedDeviceIoSubmitNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);
            // Only serial-capable drivers get the SerialConnection branch beneath the device
            // level.
            if (deviceDriver is DomainSerializerDriveConverter serialDevice)
            {
                var serialCommands = new SerialConnectionCommands(serialDevice);
                cmdLevel.AddCmd(serialCommands.CmdLevel);
            }

            // Driver-specific commands are added last, after the shared ones.
            deviceDriver.AddCommands(cmdLevel);
        }

        private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e)
        {
            // A driver that is not a Dante driver is ignored.
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                AddDiagnostics(driver);
            }
        }

        private void OnRemovedDevice(object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                RemoveDiagnostics(driver);
            }
        }

        /// <summary>
        ///     Attempt to add diagnostics for the Dante device to the general diagnostics.
        /// </summary>
        /// <param name="deviceDriver">The Dante device being diagnosed.</param>
        /// <returns>Whether diagnostics were successfully added.</returns>
        public bool AddDiagnostics(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);
            // Keyed by host index, not by driver, so a second driver reporting the same index is
            // refused until the first is removed.
            var index = deviceDriver.IndexOnHost;

            lock (deviceCommandLevels)
            {
                if (deviceCommandLevels.ContainsKey(index))
                {
                    return false;
                }

                var cmdLevel = BuildCommandLevel(index);
                AddDeviceCommands(cmdLevel, deviceDriver);
                // The level is fully populated before it is recorded and published, so the
                // diagnostic tree never shows a half-built branch.
                deviceCommandLevels[index] = cmdLevel;

                generalDiagnostics.FindActivatorAndAddCommand.AddCmd(cmdLevel);
            }

            return true;
        }

        /// <summary>
        ///     Attempt to remove diagnostics for the Dante device.
        /// </summary>
        /// <param name="deviceDriver">The Dante device being disintegrated.</param>
        /// <returns>Whether the diagnostics were successfully disintegrated.</returns>
        public bool RemoveDiagnostics(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);
            var index = deviceDriver.IndexOnHost;

            lock (deviceCommandLevels)
            {
                // Removing a device that never got diagnostics, or removing it twice, returns
                // false and changes nothing.
                if (!deviceCommandLevels.TryGetValue(index, out var cmdLevel))
                {
                    return false;
                }

                generalDiagnostics.FindActivatorAndAddCommand.RemoveCmd(cmdLevel);
                deviceCommandLevels.Remove(index);
            }

            return true;
        }
    }
}
