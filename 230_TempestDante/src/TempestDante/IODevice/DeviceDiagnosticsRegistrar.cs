/*
 * Keeps one diagnostics command level under the diagnostics root for each hosted Dante device
 * driver. The constructor subscribes to the host's integrate and remove events, which route to
 * AddDevice and RemoveDevice. Both methods key a dictionary by the driver's index on its host and
 * lock it, so a repeated add or remove for one index returns false instead of duplicating or
 * failing. Each level is named "D" plus the index and holds name commands, any serial connection
 * commands and the driver's own commands.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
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

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DeviceDiagnosticsRegistrar : ServerBootstrapComponent
    {
        private readonly FileTableOutlineAttribute diagnosticsRoot;
        /// <summary>
        /// Maps a host index to the level attached under the diagnostics root; all access locks
        /// this dictionary itself.
        /// </summary>
        private readonly Dictionary<Int32, CmdLevel> deviceCmdLevels = new Dictionary<Int32, CmdLevel>();

        [ImportingConstructor]
        private DeviceDiagnosticsRegistrar(FileTableOutlineAttribute diagnosticsRoot)
        {
            this.diagnosticsRoot = diagnosticsRoot;

            DeviceCollection devices = DanteDevicesHost.Instance.HostedDevices;
            // Handlers are attached when MEF creates this shared part, so levels are added from
            // the first event raised after that.
            devices.HostedDeviceIntegrated += this.OnHostedDeviceIntegrated;
            devices.RemovedDevice += this.OnRemovedDevice;
        }

        private static String GetCmdLevelName(Int32 index)
        {
            // The invariant culture keeps index 12 as "D12" in any locale.
            return "D" + index.ToString(CultureInfo.InvariantCulture);
        }

        private static String GetCmdLevelDescription(Int32 index)
        {
            return String.Format("Diagnostics for the device at index {0}.", index);
        }

        private static CmdLevel CreateCmdLevel(Int32 index)
        {
            return new CmdLevel(GetCmdLevelName(index), GetCmdLevelDescription(index));
        }

        private static void AddDeviceCommands(CmdLevel cmdLevel, DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(cmdLevel != null, "cmdLevel != null");
            PriroraAssert.Assert(deviceDriver != null, "deviceDriver != null");

            // These command objects are not kept anywhere; the level is passed to their
            // constructors.
            new IndexedDeviceNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);
            new IndexedDeviceIoSubmitNameCommand(deviceDriver.Host, deviceDriver.IndexOnHost, cmdLevel);

            // Only drivers that also implement NodeListOutlineAttribute get a nested
            // SerialConnection level.
            NodeListOutlineAttribute serialConnectionHost = deviceDriver as NodeListOutlineAttribute;
            if (serialConnectionHost != null)
            {
                SerialConnectionCmdLevel connectionCallbacks =
                    new SerialConnectionCmdLevel(serialConnectionHost);

                cmdLevel.AddCmd(connectionCallbacks.CmdLevel);
            }

            // Add specific device's Commands to the Tree
            deviceDriver.AddCommands(cmdLevel);
        }

        private void OnHostedDeviceIntegrated(Object sender, DeviceEventArgs e)
        {
            // A driver that is not a DanteDeviceDriver is ignored.
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                this.AddDevice(driver);
            }
        }

        private void OnRemovedDevice(Object sender, DeviceEventArgs e)
        {
            if (e.DeviceDriver is DanteDeviceDriver driver)
            {
                this.RemoveDevice(driver);
            }
        }

        public Boolean AddDevice(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);

            // The UInt16 index is the key, so index 3 produces level "D3" and is stored under 3.
            UInt16 key = deviceDriver.IndexOnHost;
            lock (this.deviceCmdLevels)
            {
                // A second add for the same index leaves the existing level in place.
                if (this.deviceCmdLevels.ContainsKey(key))
                {
                    return false;
                }

                Int32 index = (Int32)key;
                CmdLevel cmdLevel = CreateCmdLevel(index);

                // Add the specific device's Commands to the Menu.
                AddDeviceCommands(cmdLevel, deviceDriver);
                // Storing the level and attaching it happen under the same lock, so RemoveDevice
                // never sees one step without the other.
                this.deviceCmdLevels[index] = cmdLevel;
                this.diagnosticsRoot.TestFunctionAndReplacePage.AddCmd(cmdLevel);
            }

            return true;
        }

        public Boolean RemoveDevice(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);

            UInt16 key = deviceDriver.IndexOnHost;
            lock (this.deviceCmdLevels)
            {
                CmdLevel cmdLevel;
                // Returns false for an index that was never added or was already removed.
                if (!this.deviceCmdLevels.TryGetValue(key, out cmdLevel))
                {
                    return false;
                }

                // The level is detached from the tree before it is forgotten, so a removed
                // device's commands no longer appear.
                this.diagnosticsRoot.TestFunctionAndReplacePage.RemoveCmd(cmdLevel);
                this.deviceCmdLevels.Remove(key);
            }

            return true;
        }
    }
}
