using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Component that will create and add a "Dante device information command" to the
    /// the underlying diagnostics level of <see cref="DeviceDiagnosticsLevel"/> in response to a
    /// driver instance being added for a Dante I/O device, and remove it again when the
    /// device is removed.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class DeviceDiagnosticsRegistrar : IServerBootstrapComponent
    {
        /// <summary>
        /// Keyed by the driver's index on the host, so one index gets only one diagnostics level
        /// even if several drivers share it.
        /// </summary>
        private readonly Dictionary<int, CmdLevel> levelsByIndex =
            new Dictionary<int, CmdLevel>();

        private readonly DeviceDiagnosticsLevel diagnosticsLevel;

        /// <summary>Constructs an instance.</summary>
        [ImportingConstructor]
        private DeviceDiagnosticsRegistrar(DeviceDiagnosticsLevel level, DevicesHost devicesHost)
        {
            diagnosticsLevel = level;
            var hostedDevices = devicesHost.HostedDevices;
            // Handlers are hooked in the constructor, so devices integrated before this component
            // was built get no diagnostics level here.
            hostedDevices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
            hostedDevices.RemovedDevice += OnRemovedDevice;
        }

        private static string GetLevelName(int index)
        {
            // Invariant culture keeps names such as "D3" free of locale-specific digits.
            return "D" + index.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string GetLevelDescription(int index)
        {
            return string.Format("Diagnostics for the device at index {0}.", index);
        }

        private static CmdLevel CreateLevel(int index)
        {
            return new CmdLevel(GetLevelName(index),
                GetLevelDescription(index));
        }

        private static void AddCommands(CmdLevel level,
                                                     DanteDeviceDriver driver)
        {
            // The command is built with the level, and the level is passed to its constructor;
            // this registrar keeps no other reference to it.
            new IndexedDeviceNameCommand(driver.Host, driver.IndexOnHost, level);
            driver.AddCommands(level);
        }

        private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs args)
        {
            // Non-Dante drivers are ignored.
            if (args.DeviceDriver is DanteDeviceDriver driver)
            {
                AddDiagnostics(driver);
            }
        }

        private void OnRemovedDevice(object sender, DeviceEventArgs args)
        {
            if (args.DeviceDriver is DanteDeviceDriver driver)
            {
                RemoveDiagnostics(driver);
            }
        }

        /// <summary>
        /// Creates and adds diagnostics tree level and diagnostics commands for specified
        /// Dante device.
        /// </summary>
        /// <param name="driver">
        /// Instance of a driver for the Dante I/O device.
        /// </param>
        /// <returns>
        /// Whether or not a new diagnostics level and commands were created for the driver.
        /// </returns>
        public bool AddDiagnostics(DanteDeviceDriver driver)
        {
            ushort index = driver.IndexOnHost;

            lock (levelsByIndex) {
                // A second driver at an existing index returns false without adding commands.
                if (levelsByIndex.ContainsKey(index)) {
                    return false;
                }

                // The level gets its commands before it is attached to the diagnostics tree, so it
                // never appears in the tree without them.
                CmdLevel level = CreateLevel(index);
                AddCommands(level, driver);
                levelsByIndex[index] = level;
                diagnosticsLevel.Level.AddCmd(level);
            }

            return true;
        }

        /// <summary>
        /// Removes diagnostics tree level of specified Dante device and removes the
        /// device from the internal collection.
        /// </summary>
        /// <param name="driver">
        /// Instance of a driver for the Dante I/O device.
        /// </param>
        /// <returns>
        /// Whether or not a level and commands were removed for the driver.
        /// </returns>
        public bool RemoveDiagnostics(DanteDeviceDriver driver)
        {
            ushort index = driver.IndexOnHost;

            lock (levelsByIndex) {
                CmdLevel level;

                if (! levelsByIndex.TryGetValue(index, out level)) {
                    return false;
                }

                // Only the level is detached; the drivers' commands stay inside the removed level.
                diagnosticsLevel.Level.RemoveCmd(level);
                levelsByIndex.Remove(index);
            }

            return true;
        }
    }
}
