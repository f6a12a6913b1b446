/*
 * Lists each routing device's supported switch VLAN configurations as a console table.
 * VlanConfigRow wraps every supported configuration and records whether it equals the device's
 * current configuration and its configuration on reboot. AddCommand builds those rows for each
 * device and passes them to a shared Tabulator, or prints a notice when the device reports no
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    static class FormSerializer
    {
        /// <summary>
        /// One table row: a supported configuration and its two flags, computed once when the row
        /// is built.
        /// </summary>
        private class VlanConfigRow
        {
            private VlanConfigRow(SwitchVlanConfig config, bool isCurrent, bool isInitial)
            {
                this.Config = config;
                this.IsCurrent = isCurrent;
                // The isInitial argument becomes IsOnReboot.
                this.IsOnReboot = isInitial;
            }

            /// <summary>
            /// Returns null, not an empty array, when the handler has no supported list, so callers
            /// can tell "no list" apart from "empty list".
            /// </summary>
            public static VlanConfigRow[] FromDevice(RoutingDevice device)
            {
                var h = device.SwitchVlanConfigHandler;
                var supportedSwitchVlanConfigs = h.SupportedSwitchVlanConfigs;
                if (supportedSwitchVlanConfigs == null)
                {
                    return null;
                }
                // Flags are found with Equals, so a configuration that equals neither the current
                // nor the reboot configuration gets two false flags.
                return supportedSwitchVlanConfigs.Select(config =>
                        new VlanConfigRow(config, config.Equals(h.CurrentSwitchVlanConfig), config.Equals(h.SwitchVlanConfigOnReboot)))
                    .ToArray();
            }

            // ReSharper disable once InconsistentNaming
            public SwitchVlanConfig Config { get; private set; }
            public bool IsCurrent { get; private set; }
            public bool IsOnReboot { get; private set; }
        }

        /// <summary>
        /// Shared column layout for the table; each port mask is shown in uppercase hex, so a mask
        /// of 255 appears as "FF".
        /// </summary>
        private static readonly Tabulator<VlanConfigRow> vlanConfigTabulator =
            new Tabulator<VlanConfigRow>(
                new ColumnDefinition<VlanConfigRow>("name", p => p.Config.Name),
                new ColumnDefinition<VlanConfigRow>("ID", p => p.Config.Id),
                new ColumnDefinition<VlanConfigRow>("current", p => p.IsCurrent.ToCheckMarkString()),
                new ColumnDefinition<VlanConfigRow>("on reboot", p => p.IsOnReboot.ToCheckMarkString()),
                new ColumnDefinition<VlanConfigRow>("port masks", p => p.Config.VlanPortMasks.Select(v => v.ToString("X")).AsString(false, false, " ")));

        /// <summary>
        /// The verbose flag is passed unchanged to Tabulate.
        /// </summary>
        public static void AddCommand(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            foreach (var x in devices.Select(d => new
            {
                device = d,
                configs =
                    VlanConfigRow.FromDevice(d)
            }))
            {
                // Only a null list takes this branch; an empty array still goes to the tabulator.
                if (x.configs == null)
                {
                    Console.WriteLine("No switch VLAN configurations available for {0}.", x.device);
                    continue;
                }

                Console.WriteLine("Switch VLAN configuration for {0}:", x.device);
                Console.WriteLine(vlanConfigTabulator.Tabulate(x.configs, verbose));
            }
        }
    }
}
