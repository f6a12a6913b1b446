/*
 * Keeps one diagnostics command level per hosted Dante driver, keyed by the driver's index on the
 * host. The constructor subscribes to the shared host's device collection, so integration and
 * removal events add or remove levels under the EnableMemory level of the injected root. Each
 * level is named "D" plus the index. It holds the two name commands, a serial connection sublevel
 * when the driver is an AssistantStackEditorSerializer, and the driver's own commands. A lock on
 * the dictionary serializes AddDevice and RemoveDevice.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Server component responsible for creating diagnostics command levels on
    /// all Dante Device Drivers.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteDeviceDiagnosticsComponent : ServerBootstrapComponent
    {
        private readonly BookmarkTokenEditorSerializer _diagnosticsRoot;
        /// <summary>
        /// The key is the driver's IndexOnHost, so at most one level exists per index. A second
        /// driver with the same index gets no level while the first one's level is registered.
        /// </summary>
        private readonly Dictionary<int, CmdLevel> _cmdLevelsByIndex = new Dictionary<int, CmdLevel>();

        [ImportingConstructor]
        private DanteDeviceDiagnosticsComponent(BookmarkTokenEditorSerializer diagnosticsRoot)
        {
            _diagnosticsRoot = diagnosticsRoot;

            DeviceCollection devices = DanteDevicesHost.Instance.HostedDevices;
            // Events from the shared collection drive the additions and removals below; these
            // handlers ignore drivers that are not DanteDeviceDriver.
            devices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
            devices.RemovedDevice += OnRemovedDevice;
        }

        private static string GetCmdLevelName(int index)
        {
            // For index 5 the name is "D5"; the invariant culture keeps the digits the same under
            // any current culture.
            return "D" + index.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string GetCmdLevelDescription(int index)
        {
            return string.Format("Diagnostics for the device at index {0}.", index);
        }

        private static CmdLevel CreateCmdLevel(int index)
        {
            return new CmdLevel(GetCmdLevelName(index), GetCmdLevelDescription(index));
        }

        private static void AddDeviceCommands(CmdLevel cmdLevel, DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(cmdLevel != null, "cmdLevel != null");
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");

            // These objects are created only for their side effect of registering with cmdLevel
            // and are not kept. The first one receives the index as an int, the second as the
            // ushort.
            new IndexedDeviceNameCommand(deviceDriver.Host, (int) deviceDriver.IndexOnHost, cmdLevel);
            new IndexedDeviceIoSubmitNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);

            // Only drivers of this type get the nested "SerialConnection" level with the connect,
            // get, set and status commands.
            AssistantStackEditorSerializer serialConnectionDeviceDriver = deviceDriver as AssistantStackEditorSerializer;
            if (serialConnectionDeviceDriver != null)
            {
                SerialConnectionDiagnostics serialDiagnostics = new SerialConnectionDiagnostics(serialConnectionDeviceDriver);
                cmdLevel.AddCmd(serialDiagnostics.CmdLevel);
            }
            deviceDriver.AddCommands(cmdLevel);
        }

        private void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e)
        {
            // A driver that is not a DanteDeviceDriver is ignored.
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                AddDevice(driver);
            }
        }

        private void OnRemovedDevice(object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                RemoveDevice(driver);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when a level for the driver's index already exists;
        /// returns true after adding one.
        /// </summary>
        public bool AddDevice(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);

            ushort indexOnHost = deviceDriver.IndexOnHost;

            lock (_cmdLevelsByIndex)
            {
                if (_cmdLevelsByIndex.ContainsKey(indexOnHost))
                {
                    // Address is in the dictionary already - do nothing.
                    return false;
                }

                // The level is fully populated before it is stored and attached to the root, all
                // while the lock is held.
                CmdLevel cmdLevel = CreateCmdLevel(indexOnHost);

                AddDeviceCommands(cmdLevel, deviceDriver);

                _cmdLevelsByIndex[indexOnHost] = cmdLevel;

                _diagnosticsRoot.EnableMemory.AddCmd(cmdLevel);
            }
            return true;
        }

        /// <summary>
        /// Returns false when no level is registered for the index. The lookup uses only the index,
        /// so passing a different driver that shares it removes the existing level.
        /// </summary>
        public bool RemoveDevice(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);

            ushort indexOnHost = deviceDriver.IndexOnHost;
            lock (_cmdLevelsByIndex)
            {
                CmdLevel cmdLevel;
                if (!_cmdLevelsByIndex.TryGetValue(indexOnHost, out cmdLevel))
                {
                    return false;
                }
                // The level is detached from the root and then forgotten, so a later AddDevice can
                // register a fresh level for the same index.
                _diagnosticsRoot.EnableMemory.RemoveCmd(cmdLevel);
                _cmdLevelsByIndex.Remove(indexOnHost);
            }
            return true;
        }
    }
}
