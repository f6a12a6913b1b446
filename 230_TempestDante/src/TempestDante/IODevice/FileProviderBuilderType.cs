/*
 * Builds a diagnostics command level for each hosted Dante device driver and takes it away again
 * when the driver is removed. The constructor subscribes to the hosted device collection's
 * integration and removal events. The integration handler calls DisposeConfigAndClearCommand,
 * which creates a level for the driver's host index, fills it with the driver's commands, records
 * it in deviceLevels and adds it under the root level of the shared NetworkProviderBuilderType.
 * The removal handler calls ViewQueueAndClearCommand, which finds the level by the same index and
 * removes it from the root level and from the dictionary.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Globalization;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed internal class FileProviderBuilderType : IServerBootstrapComponent
    {
        private readonly NetworkProviderBuilderType diagnosticsCommand;
        /// <summary>
        /// Maps a device's host index to its diagnostics level, so there is at most one level per
        /// index; it is also the lock object for both add and remove.
        /// </summary>
        private readonly Dictionary<int, CmdLevel> deviceLevels = new();
        [ImportingConstructor]
        private FileProviderBuilderType(NetworkProviderBuilderType command, DevicesHost devicesHost)
        {
            diagnosticsCommand = command;

            var deviceCollection = devicesHost.HostedDevices;
            deviceCollection.HostedDeviceIntegrated += HostedDevices_HostedDeviceIntegrated;
            deviceCollection.RemovedDevice += HostedDevices_RemovedDevice;
        }

        /// <summary>
        /// A char plus a string concatenates, so index 3 gives the level name "D3".
        /// </summary>
        private static string GetLevelName(int index) => 'D' + index.ToString(CultureInfo.InvariantCulture);

        private static string GetLevelDescription(int index) => string.Format(CultureInfo.CurrentCulture, "Diagnostics for the device at index {0}.", index);

        private static CmdLevel CreateLevel(int index) => new(GetLevelName(index), GetLevelDescription(index));

        private static void AddDeviceCommands(CmdLevel level, PRIRORA.TempestDante.IODevice.DanteDeviceDriver device)
        {
            new IndexedDeviceNameCommand(device.Host, device.IndexOnHost, level);
            device.AddCommands(level);
        }

        /// <summary>
        /// A driver of another type is not a Dante device driver and is skipped by the handlers.
        /// </summary>
        private void HostedDevices_HostedDeviceIntegrated(object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is PRIRORA.TempestDante.IODevice.DanteDeviceDriver device)
                DisposeConfigAndClearCommand(device);
        }

        private void HostedDevices_RemovedDevice(object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is PRIRORA.TempestDante.IODevice.DanteDeviceDriver device)
                ViewQueueAndClearCommand(device);
        }

        public bool DisposeConfigAndClearCommand(PRIRORA.TempestDante.IODevice.DanteDeviceDriver device)
        {
            // The key is the driver's host index as an int; the same conversion is used on
            // removal, so both paths find the same entry.
            var deviceIndex = (int)device.IndexOnHost;

            lock (deviceLevels)
            {
                // A second driver with an index that is already registered gets no level, and the
                // method returns false.
                if (deviceLevels.ContainsKey(deviceIndex))
                    return false;

                var deviceCommand = CreateLevel(deviceIndex);
                AddDeviceCommands(deviceCommand, device);
                deviceLevels[deviceIndex] = deviceCommand;
                // Adding the level to the root level is what makes it reachable under the
                // "IODevice" command.
                diagnosticsCommand.SortMemoryAndClearCommand.AddCmd(deviceCommand);
            }

            return true;
        }

        public bool ViewQueueAndClearCommand(PRIRORA.TempestDante.IODevice.DanteDeviceDriver device)
        {
            var deviceIndex = (int)device.IndexOnHost;
            lock (deviceLevels)
            {
                // Returns false when no level was registered for this index, for example when the
                // add was refused as a duplicate.
                if (!deviceLevels.TryGetValue(deviceIndex, out var deviceCommand))
                    return false;

                // The level is taken out of the root level before its dictionary entry is dropped,
                // and both steps happen inside the lock.
                diagnosticsCommand.SortMemoryAndClearCommand.RemoveCmd(deviceCommand);
                deviceLevels.Remove(deviceIndex);
            }

            return true;
        }
    }
}
