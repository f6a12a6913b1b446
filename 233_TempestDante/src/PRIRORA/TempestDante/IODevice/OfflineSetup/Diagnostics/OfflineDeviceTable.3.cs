/*
 * Formats offline device configurations as a text table on the console. A single static Tabulator
 * is built once, when the type is first used, and is shared by every call. It holds two column
 * sets: the first has id, networked state, contract and device name, and the second has device id,
 * networking history and input and output counts. Print passes the devices and the verbose flag
 * straight to it.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.CmdInterp.OutputFormatting;

    using Device = Implementation.ISpecifiesOfflineDevice;
    using Column = PRIRORA.CmdInterp.OutputFormatting.ColumnDefinition<Implementation.ISpecifiesOfflineDevice>;
    using Capabilities = NetworkTypes.IODevice.Capabilities;

    internal static class OfflineDeviceTable
    {
        private static readonly Tabulator<Device> Table = new Tabulator<Device>(
            new Column[] {
                new Column("id", (cmdData) => cmdData.Uid),
                new Column("networked", (cmdData) => cmdData.IsNetworked.ToCheckMarkString()),
                new Column("contract", (cmdData) => cmdData.DeviceLink.Contract),
                new Column("device name", (cmdData) => cmdData.DeviceLink.ResolutionData.DeviceName),
            },
            new Column[] {
                new Column("device id", (cmdData) => cmdData.DeviceLink.ResolutionData.DeviceId),
                new Column("ever networked", (cmdData) => cmdData.WasEverNetworked.ToCheckMarkString()),
                new Column("ins", (cmdData) => GetCapability(cmdData, (c) => c.NumInputs)),
                new Column("outs", (cmdData) => GetCapability(cmdData, (c) => c.NumOutputs)),
            });

        /// <summary>
        /// Walks from the settings to the Dante-specific linked settings to the capabilities and
        /// returns null at the first step that is missing. Linked settings of any other type also
        /// give null. This way the ins and outs cells get null rather than an exception, and
        /// otherwise the selected count is returned boxed as object.
        /// </summary>
        private static object GetCapability(Device device, Func<Capabilities, int> selector)
        {
            var settings = device.Settings;
            if (settings == null)
                return null;

            if (!(settings.LinkedDeviceSettings is DanteDeviceSettings danteSettings))
                return null;

            var caps = danteSettings.Capabilities;
            if (null == caps)
                return null;

            return selector(caps);
        }

        public static void Print(IEnumerable<Device> devices, bool verbose = false)
            => Console.WriteLine(Table.Tabulate(devices, verbose));
    }
}
