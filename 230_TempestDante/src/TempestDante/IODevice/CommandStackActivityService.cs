/*
 * Keeps one diagnostic command level per hosted Dante device, keyed by the device's index on its
 * host, and hangs it under the shared IODevice diagnostics level. Events from the host's device
 * collection drive the add and remove paths, and drivers that are not Dante drivers are passed
 * over. The levels dictionary is the shared state; both paths lock it so the existence check, the
 * dictionary change and the parent-level change happen as one step.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Exports <see cref="CmdLevel"/> instances for access to diagnostics on <see cref="IDevice"/> instances
    /// hosted by an instance of <see cref="DevicesHost"/> imported in its constructor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class CommandStackActivityService : IServerBootstrapComponent
    {
        /// <summary>
        /// Supplies the parent level, SplitDomainAndClonePane, that every per-device level is added
        /// to and removed from.
        /// </summary>
        private readonly SymbolFactoryActivityService diagnostics;
        /// <summary>
        /// Holds at most one level per index and doubles as the lock object; keeping the exact
        /// instance is what lets removal detach the same level that was added.
        /// </summary>
        private readonly Dictionary<int, CmdLevel> levels = new Dictionary<int, CmdLevel>();

        /// <summary>
        /// The collection's events are the only trigger wired up here; the public add and remove
        /// methods can also be called directly.
        /// </summary>
        [ImportingConstructor]
        private CommandStackActivityService(SymbolFactoryActivityService deviceDiagnostics, DevicesHost devicesHost)
        {
            diagnostics = deviceDiagnostics;
            DeviceCollection deviceCollection = devicesHost.HostedDevices;
            deviceCollection.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
            deviceCollection.RemovedDevice += OnRemovedDevice;
        }

        private static string GetLevelName(int index)
        {
            // Invariant culture keeps the digits culture-independent; index 3 gives "D3".
            return "D" + index.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetLevelDescription(int index)
        {
            return string.Format("Diagnostics for the device at index {0}.", index);
        }

        private static CmdLevel CreateLevel(int index)
        {
            return new CmdLevel(GetLevelName(index), GetLevelDescription(index));
        }

        private static void AddDeviceCommands(CmdLevel level, DanteDeviceDriver driver)
        {
            // The command object is handed the level when constructed and is not kept in a
            // variable here.
            new IndexedDeviceNameCommand(driver.Host, driver.IndexOnHost, level);
            PRIRORA.IODevice.Diagnostics.Extensions.AddCommands(driver, level);
        }

        private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e)
        {
            // A driver that is not a Dante driver is ignored.
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                ResolveActivityAndClonePane(driver);
            }
        }

        private void OnRemovedDevice(object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                SortTeltanexAndClonePane(driver);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when a level already exists for the index, so a
        /// repeated integration for the same index keeps the first level. The level is fully
        /// populated before it is stored and published under the parent.
        /// </summary>
        public bool ResolveActivityAndClonePane(DanteDeviceDriver driver)
        {
            ushort indexOnHost = driver.IndexOnHost;
            lock (levels)
            {
                if (levels.ContainsKey(indexOnHost))
                {
                    return false;
                }

                CmdLevel cmdLevel = CreateLevel(indexOnHost);
                AddDeviceCommands(cmdLevel, driver);
                levels[indexOnHost] = cmdLevel;
                diagnostics.SplitDomainAndClonePane.AddCmd(cmdLevel);
            }

            return true;
        }

        /// <summary>
        /// Returns false when no level is recorded for the index. Lookup is by index alone, so a
        /// different driver with the same index removes the level built for the earlier one.
        /// </summary>
        public bool SortTeltanexAndClonePane(DanteDeviceDriver driver)
        {
            ushort indexOnHost = driver.IndexOnHost;
            lock (levels)
            {
                CmdLevel cmdLevel;
                if (!levels.TryGetValue(indexOnHost, out cmdLevel))
                {
                    return false;
                }

                diagnostics.SplitDomainAndClonePane.RemoveCmd(cmdLevel);
                levels.Remove(indexOnHost);
            }

            return true;
        }
    }
}
