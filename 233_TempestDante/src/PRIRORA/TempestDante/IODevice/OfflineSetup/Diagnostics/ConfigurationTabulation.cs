/*
 * Prints offline device configurations to the console as a table. A static Tabulator is set up
 * once with two groups of columns that read each ISpecifiesOfflineDevice: its UID, networked
 * flags, link contract, device name and id, and input and output counts. Print hands the caller's
 * configurations and verbose flag to that tabulator and writes the text it returns. The input and
 * output counts go through GetCapabilityValue, so a configuration without Dante capability data
 * still gets a row, with those cells empty.
 */
#region Using Directives

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    internal static class ConfigurationTabulation
    {
        /// <summary>
        /// The second column array is passed to the Tabulator separately from the first. The "ins"
        /// and "outs" cells both use GetCapabilityValue, which gives null rather than throwing when
        /// any link in the settings chain is missing.
        /// </summary>
        private static readonly Tabulator<ISpecifiesOfflineDevice> tabulator = new Tabulator<ISpecifiesOfflineDevice>(
            new[]
            {
                new ColumnDefinition<ISpecifiesOfflineDevice>("id", c => c.Uid),
                new ColumnDefinition<ISpecifiesOfflineDevice>("networked", c => OutputFormattingExtensions.ToCheckMarkString(c.IsNetworked)),
                new ColumnDefinition<ISpecifiesOfflineDevice>("contract", c => c.DeviceLink.Contract),
                new ColumnDefinition<ISpecifiesOfflineDevice>("device name", c => c.DeviceLink.ResolutionData.DeviceName)
            },
            new[]
            {
                new ColumnDefinition<ISpecifiesOfflineDevice>("device id", c => c.DeviceLink.ResolutionData.DeviceId),
                new ColumnDefinition<ISpecifiesOfflineDevice>("ever networked", c => OutputFormattingExtensions.ToCheckMarkString(c.WasEverNetworked)),
                new ColumnDefinition<ISpecifiesOfflineDevice>("ins", c => GetCapabilityValue(c, caps => caps.NumInputs)),
                new ColumnDefinition<ISpecifiesOfflineDevice>("outs", c => GetCapabilityValue(c, caps => caps.NumOutputs))
            });

        /// <summary>
        /// Walks Settings, then LinkedDeviceSettings, then Capabilities, and returns null at the
        /// first gap. For example, linked settings that are not DanteDeviceSettings fail the "as"
        /// cast, so both counts come back null; otherwise the selected int is returned boxed.
        /// </summary>
        private static object GetCapabilityValue(ISpecifiesOfflineDevice configuration, System.Func<Capabilities, int> selector)
        {
            OfflineDeviceSettings d = configuration.Settings;
            if (d == null)
                return null;

            var e = d.LinkedDeviceSettings as DanteDeviceSettings;
            if (e == null)
                return null;

            Capabilities f = e.Capabilities;
            if (f == null)
                return null;
            return selector(f);
        }

        public static void Print(System.Collections.Generic.IEnumerable<ISpecifiesOfflineDevice> configurations, bool verbose = false)
        {
            System.Console.WriteLine(tabulator.Tabulate(configurations, verbose));
        }
    }
}
