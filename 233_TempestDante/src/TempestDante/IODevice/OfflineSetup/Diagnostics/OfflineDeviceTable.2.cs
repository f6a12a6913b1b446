/*
 * Formats offline device configurations into a console table. A single static Tabulator is built
 * once from two sets of column definitions, each pairing a heading with a selector that turns one
 * configuration into that cell's value. Print passes the configurations and the verbose flag to it
 * and writes the result. The ins and outs columns go through SelectCapability, which yields null
 * rather than a count when a configuration has no Dante settings with capabilities.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Represents a type that formats offline I/O device configurations for console output.
    /// </summary>
    static class OfflineDeviceTable
    {
        /// <summary>
        /// The tabulator object used to format the output.
        /// </summary>
        static readonly Tabulator<ISpecifiesOfflineDevice> tabulator = new Tabulator<ISpecifiesOfflineDevice>(
            new[]
            {
                new ColumnDefinition<ISpecifiesOfflineDevice>(
                    "id",
                    SelectUid),

                new ColumnDefinition<ISpecifiesOfflineDevice>(
                    "networked",
                    SelectIsNetworked),

                new ColumnDefinition<ISpecifiesOfflineDevice>(
                    "contract",
                    SelectContract),

                new ColumnDefinition<ISpecifiesOfflineDevice>(
                    "device name",
                    SelectDeviceName)
            },
            new[]
            {
                new ColumnDefinition<ISpecifiesOfflineDevice>(
                    "device id",
                    SelectDeviceId),

                new ColumnDefinition<ISpecifiesOfflineDevice>(
                    "ever networked",
                    SelectWasEverNetworked),

                new ColumnDefinition<ISpecifiesOfflineDevice>(
                    "ins",
                    SelectNumInputs),

                new ColumnDefinition<ISpecifiesOfflineDevice>(
                    "outs",
                    SelectNumOutputs),
            }
        );

        /// <summary>
        /// Walks Settings, then LinkedDeviceSettings as DanteDeviceSettings, then Capabilities,
        /// returning null at the first missing step. This includes linked settings of another type,
        /// where the as cast gives null. Only when all three are present does it apply the selector
        /// and box the int it returns.
        /// </summary>
        private static object SelectCapability(
            ISpecifiesOfflineDevice offlineDeviceConfig,
            Func<Capabilities, int> selector)
        {
            // Dereference the arguments...

            var deviceSettings = offlineDeviceConfig.Settings;

            if (deviceSettings == null) return null;

            var danteSettings = deviceSettings.LinkedDeviceSettings as DanteDeviceSettings;

            if (danteSettings == null) return null;

            var deviceCapabilities = danteSettings.Capabilities;

            if (deviceCapabilities == null) return null;

            return selector(deviceCapabilities);
        }

        /// <summary>
        /// Writes to <see cref="Console"/> formatted information about offline device
        /// configurations.
        /// </summary>
        /// <param name="offlineDeviceConfigs">The configurations to be written.</param>
        /// <param name="verbose">Whether the verbose columns are written as well.</param>
        public static void Print(
            IEnumerable<ISpecifiesOfflineDevice> offlineDeviceConfigs, bool verbose = false)
        {
            // Tabulate enumerates the sequence here, so any deferred filters built by the caller
            // run at this point.
            Console.WriteLine(tabulator.Tabulate(offlineDeviceConfigs, verbose));
        }

        private static object SelectUid(ISpecifiesOfflineDevice offlineDeviceConfig)
        {
            // The UID is the same value that the DELete and REASSIGN commands take as their uid
            // argument.
            return offlineDeviceConfig.Uid;
        }

        private static object SelectIsNetworked(ISpecifiesOfflineDevice offlineDeviceConfig)
        {
            // IsNetworked and WasEverNetworked use the same ToCheckMarkString conversion, so both
            // flag columns render alike.
            return offlineDeviceConfig.IsNetworked.ToCheckMarkString();
        }

        private static object SelectContract(ISpecifiesOfflineDevice offlineDeviceConfig)
        {
            return offlineDeviceConfig.DeviceLink.Contract;
        }

        private static object SelectDeviceName(ISpecifiesOfflineDevice offlineDeviceConfig)
        {
            return offlineDeviceConfig.DeviceLink.ResolutionData.DeviceName;
        }

        private static object SelectDeviceId(ISpecifiesOfflineDevice offlineDeviceConfig)
        {
            return offlineDeviceConfig.DeviceLink.ResolutionData.DeviceId;
        }

        private static object SelectWasEverNetworked(ISpecifiesOfflineDevice offlineDeviceConfig)
        {
            return offlineDeviceConfig.WasEverNetworked.ToCheckMarkString();
        }

        private static object SelectNumInputs(ISpecifiesOfflineDevice offlineDeviceConfig)
        {
            // A lambda picks which capability count to read, so both count columns share
            // SelectCapability's null handling. A configuration without Dante capabilities gets a
            // null cell rather than zero.
            return OfflineDeviceTable.SelectCapability(offlineDeviceConfig, capabilities => capabilities.NumInputs);
        }
        private static object SelectNumOutputs(ISpecifiesOfflineDevice offlineDeviceConfig)
        {
            return OfflineDeviceTable.SelectCapability(offlineDeviceConfig, capabilities => capabilities.NumOutputs);
        }
    }
}
