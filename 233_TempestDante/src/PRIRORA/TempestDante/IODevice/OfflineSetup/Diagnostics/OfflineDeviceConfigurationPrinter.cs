using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{

    /// <summary>
    /// Utilities for printing offline device configurations to the <see cref="Console"/>.
    /// </summary>
    internal static class OfflineDeviceConfigurationPrinter
    {
        /// <summary>
        /// Provides formatting of all <see cref="ISpecifiesOfflineDevice"/> instances together.
        /// </summary>
        private static readonly Tabulator<ISpecifiesOfflineDevice> summaryTabulator = new Tabulator<ISpecifiesOfflineDevice>(
            new[]
            {
                new ColumnDefinition<ISpecifiesOfflineDevice>("id", o => o.Uid),
                new ColumnDefinition<ISpecifiesOfflineDevice>("networked", o => o.IsNetworked.ToCheckMarkString()),
                new ColumnDefinition<ISpecifiesOfflineDevice>("contract", o => o.DeviceLink.Contract),
                new ColumnDefinition<ISpecifiesOfflineDevice>("device name",
                    o => o.DeviceLink.ResolutionData.DeviceName)
            },
            new[]
            {
                new ColumnDefinition<ISpecifiesOfflineDevice>("device id",
                    o => o.DeviceLink.ResolutionData.DeviceId),
                new ColumnDefinition<ISpecifiesOfflineDevice>("ever networked",
                    o => o.WasEverNetworked.ToCheckMarkString()),
                new ColumnDefinition<ISpecifiesOfflineDevice>("ins",
                    o => GetCapabilityValue(o, c => c.NumInputs)),
                new ColumnDefinition<ISpecifiesOfflineDevice>("outs",
                    o => GetCapabilityValue(o, c => c.NumOutputs))
            });

        /// <summary>
        /// Takes the <see cref="ISpecifiesOfflineDevice"/> and yields a value selected from its <see cref="Capabilities"/>.
        /// </summary>
        /// <param name="configuration">the device configuration.</param>
        /// <param name="selector">the value selector.</param>
        /// <returns>an instance or <c>null</c>.</returns>
        private static object GetCapabilityValue(
            ISpecifiesOfflineDevice configuration,
            Func<Capabilities, int> selector)
        {
            // Any missing link in the chain from settings to capabilities gives null, which leaves
            // the table cell empty instead of throwing.
            var settings = configuration.Settings;
            if (settings == null)
                return null;

            // Only Dante device settings carry capabilities; any other settings type yields null.
            var linkedDeviceSettings = settings.LinkedDeviceSettings as DanteDeviceSettings;
            if (linkedDeviceSettings == null)
                return null;

            var capabilities = linkedDeviceSettings.Capabilities;
            if (capabilities == null)
                return null;

            return selector(capabilities);
        }

        /// <summary>
        /// Prints a summary table of <see cref="ISpecifiesOfflineDevice"/> to <see cref="Console.Out"/>.
        /// </summary>
        /// <param name="configurations">the configurations.</param>
        /// <param name="verbose">whether to print all info.</param>
        public static void Print(IEnumerable<ISpecifiesOfflineDevice> configurations,
            bool verbose = false)
        {
            // With verbose false only the first column group is printed (id, networked, contract,
            // device name); verbose adds device id, ever networked, ins and outs.
            Console.WriteLine(summaryTabulator.Tabulate(configurations, verbose));
        }
    }
}
