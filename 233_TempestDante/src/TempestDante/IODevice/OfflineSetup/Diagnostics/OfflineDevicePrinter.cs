/*
 * Formats offline device configurations as a console table using one shared Tabulator built once,
 * statically. Print passes the sequence and the verbose flag to Tabulate and writes the resulting
 * text. The input and output count columns go through GetCapabilityValue, which walks the device
 * settings down to the Dante capabilities and yields null if any step of that chain is missing.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System.Collections.Generic;

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal static class OfflineDevicePrinter
    {
        /// <summary>
        /// Four columns are given as an array and four more as separate arguments. The Devices
        /// command's verbose flag reaches Tabulate unchanged through Print.
        /// </summary>
        private static readonly Tabulator<ISpecifiesOfflineDevice> tabulator = new Tabulator<ISpecifiesOfflineDevice>(
        new[]
        {
            new ColumnDefinition<ISpecifiesOfflineDevice>("id", (input) => input.Uid),
            new ColumnDefinition<ISpecifiesOfflineDevice>("networked", (input) => input.IsNetworked.ToCheckMarkString()),
            new ColumnDefinition<ISpecifiesOfflineDevice>("contract", (input) => input.DeviceLink.Contract),
            new ColumnDefinition<ISpecifiesOfflineDevice>("device name", (input) => input.DeviceLink.ResolutionData.DeviceName)
        },
        new ColumnDefinition<ISpecifiesOfflineDevice>("device id", (input) => input.DeviceLink.ResolutionData.DeviceId),
        new ColumnDefinition<ISpecifiesOfflineDevice>("ever networked", (input) => input.WasEverNetworked.ToCheckMarkString()),
        new ColumnDefinition<ISpecifiesOfflineDevice>("ins", (input) => GetCapabilityValue(input, (capabilities) => capabilities.NumInputs)),
        new ColumnDefinition<ISpecifiesOfflineDevice>("outs", (input) => GetCapabilityValue(input, (capabilities) => capabilities.NumOutputs)));

        /// <summary>
        /// Returns null when the settings are absent, when the linked settings are not
        /// DanteDeviceSettings, or when no capabilities are set. Otherwise it returns the
        /// selector's int boxed as an object, so one helper serves both the ins and the outs
        /// columns.
        /// </summary>
        private static object GetCapabilityValue(ISpecifiesOfflineDevice device, System.Func<Capabilities, int> selector)
        {
            var linkedDeviceSettings = device.Settings;
            if (linkedDeviceSettings is null)
            {
                return null;
            }

            if (!(linkedDeviceSettings.LinkedDeviceSettings is DanteDeviceSettings danteSettings))
            {
                return null;
            }

            var capabilities = danteSettings.Capabilities;
            if (capabilities == null)
            {
                return null;
            }
            return selector(capabilities);
        }

        public static void Print(IEnumerable<ISpecifiesOfflineDevice> devices, bool verbose = false)
        {
            System.Console.WriteLine(OfflineDevicePrinter.tabulator.Tabulate(devices, verbose));
        }
    }
}
