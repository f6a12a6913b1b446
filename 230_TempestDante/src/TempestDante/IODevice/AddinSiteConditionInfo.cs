/*
 * Keeps one diagnostics command level for each hosted Dante device driver, keyed by the driver's
 * index on its host. The constructor subscribes to the host's integration and removal events. On
 * integration a level named "D" plus the index is built, filled with an IndexedDeviceNameCommand
 * and the driver's own commands, recorded, and added under the shared level exposed by
 * TeltanexDesignerConditionInfo. On removal that level is taken out of both places again.
 * Non-Dante drivers become null through the cast and are ignored.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Globalization;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class AddinSiteConditionInfo : IServerBootstrapComponent
    {

        /// <summary>
        /// Shared owner of the parent level that per-device levels are attached to and detached
        /// from.
        /// </summary>
        readonly TeltanexDesignerConditionInfo diagnosticsCommand;

        /// <summary>
        /// Maps a driver's IndexOnHost to its level, so each index has at most one level; every
        /// access locks on this dictionary itself.
        /// </summary>
        readonly Dictionary<int, CmdLevel> deviceLevels = new Dictionary<int, CmdLevel>();


        [ImportingConstructor]
        AddinSiteConditionInfo(TeltanexDesignerConditionInfo command, DevicesHost devicesHost)
        {

            diagnosticsCommand = command;


            var devices = devicesHost.HostedDevices;
            devices.HostedDeviceIntegrated += OnHostedDeviceIntegrated;
            devices.RemovedDevice += OnRemovedDevice;

        }




        /// <summary>
        /// The invariant culture keeps the name independent of current culture settings, so index 3
        /// yields "D3".
        /// </summary>
        static string LevelName(int index) { return "D" + index.ToString(CultureInfo.InvariantCulture); }

        static string LevelDescription(int index) { return string.Format("Diagnostics for the device at index {0}.", index); }

        static CmdLevel CreateLevel(int index) { return new CmdLevel(LevelName(index), LevelDescription(index)); }

        /// <summary>
        /// Fills a fresh level by constructing an IndexedDeviceNameCommand with the level, then
        /// letting the driver add its own commands.
        /// </summary>
        static void AddDeviceCommands(CmdLevel level, DanteDeviceDriver driver)
        {
            new IndexedDeviceNameCommand(driver.Host, driver.IndexOnHost, level);
            driver.AddCommands(level);
        }


        /// <summary>
        /// The as cast turns any driver that isn't a DanteDeviceDriver into null, which the handler
        /// rejects.
        /// </summary>
        void OnHostedDeviceIntegrated(object sender, DeviceEventArgs e) { ReplaceProjectAndDisconnectNetwork(e.DeviceDriver as DanteDeviceDriver); }


        void OnRemovedDevice(object sender, DeviceEventArgs e) { EnableSymbolAndDisconnectNetwork(e.DeviceDriver as DanteDeviceDriver); }
        

        /// <summary>
        /// Returns false for a null driver or an index that already has a level, and true after
        /// adding one; for example, a second integration for index 2 returns false and leaves the
        /// existing D2 level in place.
        /// </summary>
        public bool ReplaceProjectAndDisconnectNetwork(DanteDeviceDriver driver)
        {

            if (driver == null) return false;

            var index = driver.IndexOnHost;

            lock (deviceLevels)
            {

                if (deviceLevels.ContainsKey(index)) return false;

                var level = CreateLevel(index);
                AddDeviceCommands(level, driver);

                // Recording and attaching both happen under the lock, so a concurrent removal sees
                // the level either fully added or not at all.
                deviceLevels[index] = level;


                diagnosticsCommand.NavigateTreeNodeAndDisconnectNetwork.AddCmd(level);

            }

            return true;

        }

        /// <summary>
        /// Returns false when no level is recorded for the index, which includes removal of a
        /// device that was never added here.
        /// </summary>
        public bool EnableSymbolAndDisconnectNetwork(DanteDeviceDriver driver)
        {

            if (driver == null) return false;

            var index = driver.IndexOnHost;

            lock (deviceLevels)
            {

                CmdLevel level;
                if (!deviceLevels.TryGetValue(index, out level)) return false;

                // Detached from the parent while still tracked, then forgotten, all under the same
                // lock.
                diagnosticsCommand.NavigateTreeNodeAndDisconnectNetwork.RemoveCmd(level);

                deviceLevels.Remove(index);

            }

            return true;

        }


    }
}
