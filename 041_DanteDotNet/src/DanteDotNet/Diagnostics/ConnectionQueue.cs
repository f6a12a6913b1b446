using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Helper class that encapsulates publishing the list of VLAN configs for each connected device, in tabulated format.
    internal static class ConnectionQueue
    {
        #region Class fields

        // Used to handle tabulated output of the list of VLAN config for each connected device.
        private static readonly Tabulator<DialogDictionary> outputCollection =
            new Tabulator<DialogDictionary>(new ColumnDefinition<DialogDictionary>("name", d => d.Config.Name),
                                            new ColumnDefinition<DialogDictionary>("ID", d => d.Config.Id),
                                            new ColumnDefinition<DialogDictionary>("current", d => d.IsCurrent.ToCheckMarkString()),
                                            new ColumnDefinition<DialogDictionary>("on reboot", d => d.IsOnReboot.ToCheckMarkString()),
                                            new ColumnDefinition<DialogDictionary>("port masks", d => d.Config.VlanPortMasks.Select(n => n.ToString("X")).AsString(false, false, " ")));

        /// <summary>
        /// Outputs the list of VLAN configs for each connected device to the console, in a well-formed table.
        /// </summary>
        /// <param name="outputCollection">Collection of connected devices. If null or empty, no output.</param>
        public static void PublishLine(IEnumerable<RoutingDevice> outputCollection, bool childWrapper)
        {
            // Each device is paired with its config array up front, so a device with no supported
            // configs still gets one line rather than being skipped.
            foreach (MenuItemConverter<RoutingDevice, DialogDictionary[]> entry in outputCollection.Select(d => new MenuItemConverter<RoutingDevice, DialogDictionary[]>(d, DialogDictionary.CheckDatabase(d))))
            {
                // A null array means the handler reported no supported configs; an empty array is
                // not null and goes on to the table branch.
                if (entry.configs == null)
                {
                    Console.WriteLine("No switch VLAN configurations available for {0}.", entry.device);
                }
                else
                {
                    Console.WriteLine("Switch VLAN configuration for {0}:", entry.device);
                    // The table columns are fixed by the static tabulator; childWrapper is passed
                    // through unchanged to Tabulate.
                    Console.WriteLine(ConnectionQueue.outputCollection.Tabulate(entry.configs, childWrapper));
                }
            }
        }

        #endregion

        #region Inline class

        // Used as the sequential backing data of the table.
        private class DialogDictionary
        {
            /// <summary>
            /// Private so that rows are only built through CheckDatabase, which works out both
            /// flags against the device's handler.
            /// </summary>
            private DialogDictionary(SwitchVlanConfig outputCollection, bool childWrapper, bool previousLine)
            {
                Config = outputCollection;
                IsCurrent = childWrapper;
                IsOnReboot = previousLine;
            }

            /// <summary>
            /// Returns an array containing the the VLAN configurations, and relevant properties of the input device.
            /// </summary>
            /// <param name="outputCollection">Input device.</param>
            /// <returns>Array containing the the VLAN config and relevant properties of the input device. If no supported configurations are available then returns null.</returns>
            public static DialogDictionary[] CheckDatabase(RoutingDevice outputCollection)
            {
                // The handler is captured once per device, so every row of that device is compared
                // against the same current and on-reboot configs.
                ReferenceLoader referenceLoader = new ReferenceLoader { outputCollection = outputCollection.SwitchVlanConfigHandler };

                SwitchVlanConfig[] configs = referenceLoader.outputCollection.SupportedSwitchVlanConfigs;

                // Null configs stay null rather than becoming an empty array, which the caller
                // reports as "no configurations".
                return configs?.Select(referenceLoader.PublishLine).ToArray();
            }

            #region Public instance properties

            // Encapsulates the switch VLAN config of a device.
            public SwitchVlanConfig Config
            {
                get { return outputCollection; }
                private set { outputCollection = value; }
            }

            // If true then the switch VLAN config is the current config of the Dante device.
            public bool IsCurrent
            {
                get { return childWrapper; }
                private set { childWrapper = value; }
            }

            // If true then the switch VLAN config is the on-reboot config of the Dante device.
            public bool IsOnReboot
            {
                get { return previousLine; }
                private set { previousLine = value; }
            }

            #endregion

            // Helper object that is created per device, through which the local method can access the device they are enumerating this for.
            private sealed class ReferenceLoader
            {
                /// <summary>
                /// Set before PublishLine is used; PublishLine reads it on every call.
                /// </summary>
                public DeviceSwitchVlanConfigHandler outputCollection;

                internal DialogDictionary PublishLine(SwitchVlanConfig outputCollection)
                {
                    // Both flags use Equals, so one config can be both current and on-reboot, and
                    // a config matching neither gets two unchecked columns.
                    return new DialogDictionary(outputCollection, outputCollection.Equals(this.outputCollection.CurrentSwitchVlanConfig), outputCollection.Equals(this.outputCollection.SwitchVlanConfigOnReboot));
                }
            }

            #region Class fields

            private SwitchVlanConfig outputCollection;

            private bool childWrapper;
            private bool previousLine;

            #endregion
        }

        #endregion
    }
}
