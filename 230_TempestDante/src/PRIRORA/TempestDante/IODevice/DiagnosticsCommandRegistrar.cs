/*
 * Keeps one command level per hosted Dante driver under the IODevice diagnostics level. The
 * constructor subscribes to the host's integrated and removed events. When a driver arrives, a
 * level named after its IndexOnHost is created and filled with name and submit-name commands plus
 * the driver's own commands, and that level is removed again when the driver leaves. A lock on the
 * index map keeps registration and unregistration from racing.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Registers and deregisters commands with the central command aggregator based
    /// on presence of Dante I/O devices loaded in the local system.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DiagnosticsCommandRegistrar : ServerBootstrapComponent
    {

        #region Private Member Functions

        [ImportingConstructor]
        private DiagnosticsCommandRegistrar(DeviceDiagnosticCommands commands)
            : base()
        {
            deviceCommands = commands;

            // Only drivers integrated after these subscriptions reach RegisterCommands from here,
            // because the constructor does not walk drivers that are already hosted.
            var devices = DevicesHost.Instance.HostedDevices;
            devices.HostedDeviceIntegrated += HandleHostedDeviceIntegrated;
            devices.RemovedDevice += HandleRemovedDevice;
        }

        private void HandleHostedDeviceIntegrated(object sender, DeviceEventArgs e)
        {
            // Drivers that are not Dante are ignored here.
            if (e.DeviceDriver is DanteDeviceDriver danteDriver)
            {
                RegisterCommands(danteDriver);
            }
        }

        private void HandleRemovedDevice(object sender, DeviceEventArgs e)
        {
            // Removal is matched by IndexOnHost, so a removed driver takes down whatever level is
            // stored for its index.
            if (e.DeviceDriver is DanteDeviceDriver danteDriver)
            {
                UnregisterCommands(danteDriver);
            }
        }

        /// <summary>
        /// Registers diagnostic commands for a Dante device driver.
        /// </summary>
        /// <param name="deviceDriver">The Dante device driver.</param>
        /// <returns>true if the registration is successful; otherwise, false.</returns>
        public bool RegisterCommands(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver is not null);

            var deviceIndex = deviceDriver.IndexOnHost;

            // The lock also covers the addition to the shared command level, so an unregister for
            // the same index cannot run between the map update and the tree update.
            lock (levelsByIndex)
            {
                // A second registration for an index that is already present returns false and
                // leaves the existing level untouched.
                if (levelsByIndex.ContainsKey(deviceIndex))
                {
                    return false;
                }

                // The level is fully populated before it is stored and attached, so the command
                // tree never exposes a half-built level.
                var level = CreateLevel(deviceIndex);
                AddDeviceCommands(level, deviceDriver);

                levelsByIndex[deviceIndex] = level;
                deviceCommands.CommandLevel.AddCmd(level);
            }

            return true;
        }

        /// <summary>
        /// Unregisters diagnostic commands for a Dante device driver.
        /// </summary>
        /// <param name="deviceDriver">The Dante device driver.</param>
        /// <returns>true if the deregistration is successful; otherwise, false.</returns>
        public bool UnregisterCommands(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver is not null);

            var deviceIndex = deviceDriver.IndexOnHost;

            lock (levelsByIndex)
            {
                // An index that was never registered, or was already removed, yields false and
                // changes nothing.
                if (!levelsByIndex.TryGetValue(deviceIndex, out var level))
                {
                    return false;
                }

                deviceCommands.CommandLevel.RemoveCmd(level);
                levelsByIndex.Remove(deviceIndex);
            }
            
            return true;
        }

        private static string GetLevelName(int deviceIndex)
        {
            // Invariant culture keeps the digits plain: index 3 gives "D3", and its description
            // reads "Diagnostics for the device at index 3."
            return ("D" + deviceIndex.ToString(CultureInfo.InvariantCulture));
        }

        private static string GetLevelDescription(int deviceIndex)
        {
            return (string.Format(
                "Diagnostics for the device at index {0}.",
                deviceIndex));
        }

        private static CmdLevel CreateLevel(int deviceIndex)
        {
            var name = GetLevelName(deviceIndex);
            var description = GetLevelDescription(deviceIndex);

            return (new CmdLevel(name, description));
        }

        private static void AddDeviceCommands(CmdLevel cmdLevel, DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(cmdLevel is not null, "cmdLevel != null");
            PriroraAssert.Assert(deviceDriver is not null, "deviceDriver != null");

            // Both command objects receive cmdLevel, and this method does not keep them.
            new IndexedDeviceNameCommand(
                deviceDriver.Host, (int)deviceDriver.IndexOnHost, cmdLevel);

            new IndexedDeviceIoSubmitNameCommand(
                deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);

            deviceDriver.AddCommands(cmdLevel);
        }
        #endregion Private Member Functions

        #region Private Fields

        private readonly DeviceDiagnosticCommands deviceCommands;

        private readonly Dictionary<int, CmdLevel> levelsByIndex =
            new Dictionary<int, CmdLevel>();

        #endregion Private Fields
    }

    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *
}
