using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Diagnostics output for offline device configurations.
    /// </summary>
    internal static class OfflineDeviceConfigurationsPrinter
    {
        /// <summary>
        /// Tabulator for printing information about all offline device configurations.
        /// </summary>
        private static readonly Tabulator<ISpecifiesOfflineDevice> tabulator =
            new Tabulator<ISpecifiesOfflineDevice>(new[]
                                                   {
                                                       new ColumnDefinition<ISpecifiesOfflineDevice>(@"id", config => config.Uid),
                                                       new ColumnDefinition<ISpecifiesOfflineDevice>(@"networked", config => config.IsNetworked.ToCheckMarkString()),
                                                       new ColumnDefinition<ISpecifiesOfflineDevice>(@"contract", config => config.DeviceLink.Contract),
                                                       new ColumnDefinition<ISpecifiesOfflineDevice>(@"device name", config => config.DeviceLink.ResolutionData.DeviceName)
                                                   },
                                                   new[]
                                                   {
                                                       new ColumnDefinition<ISpecifiesOfflineDevice>(@"device id",
                                                                                                     config => config.DeviceLink.ResolutionData.DeviceId),
                                                       new ColumnDefinition<ISpecifiesOfflineDevice>(@"ever networked",
                                                                                                     config => config.WasEverNetworked.ToCheckMarkString()),
                                                       new ColumnDefinition<ISpecifiesOfflineDevice>(@"ins", config => GetCapabilitiesValue(config, deviceCapabilities => deviceCapabilities.NumInputs)),
                                                       new ColumnDefinition<ISpecifiesOfflineDevice>(@"outs", config => GetCapabilitiesValue(config, deviceCapabilities => deviceCapabilities.NumOutputs))
                                                   });

        /// <summary>
        /// Gets a capabilities value of specified device if <see cref="ISpecifiesOfflineDevice.Settings"/> resolved
        /// to <see cref="DanteDeviceSettings"/> that has capabilities.
        /// </summary>
        /// <param name="device">Device configuration whose properties are to be read.</param>
        /// <param name="selector">Property that's to be queried.</param>
        /// <returns>Value of the specified property, or <c>null</c> if the device configuration failed to resolve.</returns>
        private static object GetCapabilitiesValue(ISpecifiesOfflineDevice device, Func<Capabilities, int> selector)
        {
            // Each step may yield null; returning null leaves the cell blank instead of throwing
            // for unresolved or non-Dante settings.
            var settings = device.Settings;
            if (settings == null)
                return null;

            // Only Dante settings carry capabilities; any other linked settings type yields null
            // here.
            var dante = settings.LinkedDeviceSettings as DanteDeviceSettings;
            if (dante == null)
                return null;

            var caps = dante.Capabilities;
            if (caps == null)
                return null;

            // The selector runs only once all three lookups have succeeded, so it never sees null
            // capabilities.
            return selector(caps);
        }

        /// <summary>
        ///   Prints offline configuration information to console.
        /// </summary>
        /// <param name="updates">Data that's to be presented.</param>
        /// <param name="verbose">If <c>true</c> (default is <c>false</c>), then verbose columns are printed as well.</param>
        public static void Print(IEnumerable<ISpecifiesOfflineDevice> updates, bool verbose = false)
        {
            // Without verbose only the first column group is printed; the second group (device id,
            // ever networked, ins, outs) is added when verbose is true.
            Console.WriteLine(tabulator.Tabulate(updates, verbose));
        }
    }
}
