#region Using Directives

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion // Using Directives

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// Output formatting of offline device configurations.
    /// </summary>
    internal static class OfflineDeviceTabulation
    {
        //  Member variable(s) -------------------------------------------------

        #region Member Variables

        /// <summary>
        /// Output formatting tabulator.
        /// </summary>
        private static readonly Tabulator<ISpecifiesOfflineDevice> tabulator =
            new Tabulator<ISpecifiesOfflineDevice>(
                    new[]
                    {
                        new ColumnDefinition<ISpecifiesOfflineDevice>(
                                "id",
                                d => d.Uid
                            ),
                        new ColumnDefinition<ISpecifiesOfflineDevice>(
                                "networked",
                                d => d.IsNetworked.ToCheckMarkString()
                            ),
                        new ColumnDefinition<ISpecifiesOfflineDevice>(
                                "contract",
                                d => d.DeviceLink.Contract
                            ),
                        new ColumnDefinition<ISpecifiesOfflineDevice>(
                                "device name",
                                d => d.DeviceLink.ResolutionData.DeviceName
                            )
                    },
                    new[]
                    {
                        new ColumnDefinition<ISpecifiesOfflineDevice>(
                                "device id",
                                d => d.DeviceLink.ResolutionData.DeviceId
                            ),
                        new ColumnDefinition<ISpecifiesOfflineDevice>(
                                "ever networked",
                                d => d.WasEverNetworked.ToCheckMarkString()
                            ),
                        new ColumnDefinition<ISpecifiesOfflineDevice>(
                                "ins",
                                d => GetCapabilityValue(
                                        d,
                                        n => n.NumInputs
                                    )
                            ),
                        new ColumnDefinition<ISpecifiesOfflineDevice>(
                                "outs",
                                d => GetCapabilityValue(
                                        d,
                                        n => n.NumOutputs
                                    )
                            )
                    }
                );

        #endregion // Member Variable(s)

        //  Support methods ----------------------------------------------------

        #region Support Methods

        /// <summary>
        /// Gets a value from the capabilities of the linked Dante device
        /// settings of the specified device.
        /// </summary>
        /// <param name="device">Specific device.</param>
        /// <param name="selector">Function that selects the intended value.</param>
        /// <returns>
        /// null if the device has no settings, no linked Dante device settings
        /// or no capabilities, else the selected value.
        /// </returns>
        private static object GetCapabilityValue (
                ISpecifiesOfflineDevice device,
                Func< Capabilities, int > selector
            )
        {
            // Each step below returns null rather than throwing, so a configuration with no
            // settings, non-Dante linked settings or no capabilities leaves an empty cell instead
            // of aborting the whole table.
            var settings = device.Settings;
            if ( settings == null )
                return null;

            // The "as" cast yields null for any linked settings type other than
            // DanteDeviceSettings, which is treated the same as having no linked settings.
            var danteSettings = settings.LinkedDeviceSettings as DanteDeviceSettings;
            if ( danteSettings == null )
                return null;

            var caps = danteSettings.Capabilities;
            if ( caps == null )
                return null;

            // The selected int is boxed into object so the column can hold either a number or
            // null.
            return selector( caps );
        }

        #endregion // Support Methods

        //  Diagnostics commands -----------------------------------------------

        #region Diagnostics Commands

        /// <summary>
        /// Prints the given offline device configurations.
        /// </summary>
        /// <param name="devices">Offline device configurations to be printed.</param>
        /// <param name="verbose">
        /// true to format data in a verbose format, as opposed to a summarized,
        /// tabular format (the default).
        /// </param>
        public static void PrintDevices (
                IEnumerable< ISpecifiesOfflineDevice > devices,
                bool verbose = false
            )
        {
            // The verbose flag passes straight to the tabulator; the first column array is the
            // summary set and the second holds the extra columns, which is how this table splits
            // them.
            Console.WriteLine(
                    tabulator.Tabulate( devices, verbose )
                );
        }

        #endregion // Diagnostics Commands
    }
}
