/*
 * Prints offline device configurations to the console as a table, using one static tabulator that
 * every call shares. The tabulator is built from two column arrays: the first holds id, networked
 * flag, contract and device name, and the second holds device id, ever-networked flag and input
 * and output counts. The caller's verbose flag goes straight to Tabulate. The input and output
 * columns read through GetCapabilityValue. It walks from a configuration's settings to its Dante
 * device settings and then to their capabilities, and yields null when any step is missing.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

#endregion // Using Directives

namespace TempestDante.IODevice.OfflineSetup.Diagnostics
{
    /// <summary>
    /// A static publisher of a list of offline device configurations.
    /// </summary>
    internal static class BitmapSiteEditorSerializer
    {
        #region Public Static Methods

        /// <summary>
        /// Publishes a selection of offline device configurations to the console.
        /// </summary>
        /// <param name="selection">
        /// The selection to be published.
        /// </param>
        /// <param name="verbose">
        /// Describes whether to provide verbose output.
        /// </param>
        public static void PublishSelection
        (
            IEnumerable<ISpecifiesOfflineDevice> selection,
            bool verbose = false
        )
        {
            // Any deferred filters the caller attached to the selection run when Tabulate reads
            // the sequence, not before this call.
            Console.WriteLine(tabulator.Tabulate(selection, verbose));
        }

        #endregion // Public Static Methods

        /// <summary>
        /// The tabulator, with summary and verbose columns.
        /// </summary>
        static readonly Tabulator<ISpecifiesOfflineDevice> tabulator =
            new Tabulator<ISpecifiesOfflineDevice>
            (
                new ColumnDefinition<ISpecifiesOfflineDevice>[]
                {
                    new ColumnDefinition<ISpecifiesOfflineDevice>
                    (
                        "id",
                        c => c.Uid
                    ),
                    new ColumnDefinition<ISpecifiesOfflineDevice>
                    (
                        "networked",
                        c => c.IsNetworked.ToCheckMarkString()
                    ),
                    new ColumnDefinition<ISpecifiesOfflineDevice>
                    (
                        "contract",
                        c => c.DeviceLink.Contract
                    ),
                    new ColumnDefinition<ISpecifiesOfflineDevice>
                    (
                        "device name",
                        c => c.DeviceLink.ResolutionData.DeviceName
                    )
                },
                new ColumnDefinition<ISpecifiesOfflineDevice>[]
                {
                    new ColumnDefinition<ISpecifiesOfflineDevice>
                    (
                        "device id",
                        c => c.DeviceLink.ResolutionData.DeviceId
                    ),
                    new ColumnDefinition<ISpecifiesOfflineDevice>
                    (
                        "ever networked",
                        c => c.WasEverNetworked.ToCheckMarkString()
                    ),
                    new ColumnDefinition<ISpecifiesOfflineDevice>
                    (
                        "ins",
                        c => GetCapabilityValue(c, caps => caps.NumInputs)
                    ),
                    new ColumnDefinition<ISpecifiesOfflineDevice>
                    (
                        "outs",
                        c => GetCapabilityValue(c, caps => caps.NumOutputs)
                    )
                }
            );

        #region Private Static Methods

        /// <summary>
        /// Returns object so a missing count can show as null rather than a misleading 0; the int
        /// from the selector is boxed. For example, a configuration with no settings gives null in
        /// both the ins and outs columns, while one whose capabilities report 8 inputs gives 8.
        /// </summary>
        private static object GetCapabilityValue
        (
            ISpecifiesOfflineDevice c,
            Func<Capabilities, int> d
        )
        {
            // Each of the three links below may be absent, and each is checked before the next is
            // read, so no column lambda throws.
            OfflineDeviceSettings settings = c.Settings;
            if (settings == null)
            {
                return null;
            }

            // The as cast yields null for linked settings of any other type instead of throwing,
            // so such configurations simply show empty counts.
            DanteDeviceSettings devSettings =
                settings.LinkedDeviceSettings as DanteDeviceSettings;
            if (devSettings == null)
            {
                return null;
            }

            Capabilities caps = devSettings.Capabilities;
            if (caps == null)
            {
                return null;
            }

            // The selector decides which count is read: the tabulator passes NumInputs for "ins"
            // and NumOutputs for "outs".
            return d(caps);
        }
        #endregion // Private Static Methods
    } // End static class BitmapSiteEditorSerializer

} // End namespace TempestDante.IODevice.OfflineSetup.Diagnostics
