/*
 * Keeps one diagnostics command level per hosted Dante device under the shared IODevice level. The
 * constructor hooks the host's integration and removal events; integration creates a level named
 * from the driver's index on the host and fills it with per-device commands, and removal takes it
 * back out. A lock-guarded dictionary keyed by index keeps at most one level per index.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class HostedDeviceDiagnostics : ServerBootstrapComponent
    {
        private readonly AssistantManagerConditionSet diagnostics;
        /// <summary>
        /// Keyed by the driver's ushort IndexOnHost widened to int, and guarded by locking the
        /// dictionary itself.
        /// </summary>
        private readonly Dictionary<int, CmdLevel> deviceLevels = new Dictionary<int, CmdLevel>();
        [ImportingConstructor]
        private HostedDeviceDiagnostics(AssistantManagerConditionSet diagnostics)
        {
            this.diagnostics = diagnostics;
            DeviceCollection devices = DevicesHost.Instance.HostedDevices;
            devices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
            devices.RemovedDevice += OnRemovedDevice;
        }
        /// <summary>
        /// Index 3 gives the level name "D3"; the invariant culture keeps the digits independent of
        /// locale.
        /// </summary>
        private static string LevelName(int index) => "D" + index.ToString(CultureInfo.InvariantCulture);
        private static string LevelDescription(int index) => string.Format("Diagnostics for the device at index {0}.", index);
        private static CmdLevel CreateLevel(int index) => new CmdLevel(LevelName(index), LevelDescription(index));
        private static void AddDeviceCommands(CmdLevel level, DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(level != null, "cmdLevel != null");
            PriroraAssert.Assert(driver != null, "deviceDriver != null");
            // Two name commands are built with the host, index and target level and aren't kept
            // here; the driver then adds its own commands.
            new IndexedDeviceNameCommand(driver.Host, driver.IndexOnHost, level);
            new IndexedDeviceIoSubmitNameCommand(driver.Host, driver.IndexOnHost, level);
            driver.AddCommands(level);
        }
        /// <summary>
        /// A driver that is not a Dante driver is skipped by the handlers.
        /// </summary>
        private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs args) { if (args.DeviceDriver is DanteDeviceDriver driver) ExtractIcon(driver); }
        private void OnRemovedDevice(object sender, DeviceEventArgs args) { if (args.DeviceDriver is DanteDeviceDriver driver) CloseAddin(driver); }
        /// <summary>
        /// Returns false without changes when the index already has a level, so a repeated
        /// integration event adds nothing; the level is filled before it is published to the root.
        /// </summary>
        public bool ExtractIcon(DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(driver != null);
            ushort index = driver.IndexOnHost;
            lock (deviceLevels) {
                if (deviceLevels.ContainsKey(index))
                    return false;
                CmdLevel level = CreateLevel(index);
                AddDeviceCommands(level, driver);
                deviceLevels[index] = level;
                diagnostics.IncreaseToolbox.AddCmd(level);
            }
            return true;
        }
        /// <summary>
        /// Returns false when no level is recorded for the index; otherwise detaches it from the
        /// root and forgets it, so a later integration at that index builds a new one.
        /// </summary>
        public bool CloseAddin(DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(driver != null);
            ushort index = driver.IndexOnHost;
            lock (deviceLevels) {
                CmdLevel level;
                if (!deviceLevels.TryGetValue(index, out level))
                    return false;
                diagnostics.IncreaseToolbox.RemoveCmd(level);
                deviceLevels.Remove(index);
            }
            return true;
        }
    }
}
