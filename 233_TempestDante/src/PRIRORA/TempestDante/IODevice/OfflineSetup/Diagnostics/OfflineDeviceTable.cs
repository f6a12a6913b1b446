/*
 * Formats offline device configurations as a console table. It uses one static tabulator built
 * from two groups of column definitions, and Print passes the devices and the verbose flag to it.
 * The input and output channel columns read device capabilities through GetCapability, which
 * returns null when any link in the settings chain is missing.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal static class OfflineDeviceTable
    {
        /// <summary>
        /// The Tabulator is built once and shared by every call to Print. The first array holds the
        /// id, networked, contract and device name columns, and the second holds device id, ever
        /// networked, ins and outs.
        /// </summary>
        private static readonly Tabulator<ISpecifiesOfflineDevice> tabulator = new Tabulator<ISpecifiesOfflineDevice>(
            new[]
            {
                new ColumnDefinition<ISpecifiesOfflineDevice>("id", device => device.Uid),
                new ColumnDefinition<ISpecifiesOfflineDevice>("networked", device => device.IsNetworked.ToCheckMarkString()),
                new ColumnDefinition<ISpecifiesOfflineDevice>("contract", device => device.DeviceLink.Contract),
                new ColumnDefinition<ISpecifiesOfflineDevice>("device name", device => device.DeviceLink.ResolutionData.DeviceName)
            },
            new[]
            {
                new ColumnDefinition<ISpecifiesOfflineDevice>("device id", device => device.DeviceLink.ResolutionData.DeviceId),
                new ColumnDefinition<ISpecifiesOfflineDevice>("ever networked", device => device.WasEverNetworked.ToCheckMarkString()),
                new ColumnDefinition<ISpecifiesOfflineDevice>("ins", device => GetCapability(device, capabilities => capabilities.NumInputs)),
                new ColumnDefinition<ISpecifiesOfflineDevice>("outs", device => GetCapability(device, capabilities => capabilities.NumOutputs))
            });

        /// <summary>
        /// GetCapability returns null in three cases: Settings is null, LinkedDeviceSettings is not
        /// DanteDeviceSettings, or Capabilities is null. Otherwise it returns the int chosen by the
        /// selector, boxed as an object.
        /// </summary>
        private static object GetCapability(ISpecifiesOfflineDevice device, Func<Capabilities, int> selector)
        {
            var settings = device.Settings;
            if (settings == null) return null;

            if (!(settings.LinkedDeviceSettings is DanteDeviceSettings danteDeviceSettings)) return null;

            var capabilities = danteDeviceSettings.Capabilities;
            if (capabilities == null) return null;

            return selector(capabilities);
        }

        /// <summary>
        /// verbose defaults to false, and the whole table is written with a single
        /// Console.WriteLine.
        /// </summary>
        public static void Print(IEnumerable<ISpecifiesOfflineDevice> devices, bool verbose = false)
        {
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
