/*
 * Prints, for each routing device, a table of the switch VLAN configurations it supports, marking
 * which one is current and which applies on reboot. FindStore pairs every device with rows built
 * by SwitchVlanConfigRow.FromDevice. It hands each non-null row array to the shared Table
 * tabulator, passing the verbose flag through. A null row array stands for a handler that reports
 * no supported configurations, and it prints a one-line notice instead of a table.
 */
using System;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class DatabaseEditor
    {
        // Methods

        public static void FindStore(System.Collections.Generic.IEnumerable<RoutingDevice> devices, bool verbose)
        {
            // The Select is lazy, so FromDevice runs for each device as the loop reaches it, just
            // before that device's output is printed.
            foreach (var record in devices.Select(x => new StreamSet<RoutingDevice, SwitchVlanConfigRow[]>(x, SwitchVlanConfigRow.FromDevice(x))))
            {
                // Null comes only from a null SupportedSwitchVlanConfigs. An empty array is not
                // null and still goes to the table branch.
                if (record.configs == null)
                {
                    System.Console.WriteLine("No switch VLAN configurations available for {0}.", record.device);
                }
                else
                {
                    System.Console.WriteLine("Switch VLAN configuration for {0}:", record.device);
                    System.Console.WriteLine(Table.Tabulate(record.configs, verbose));
                }
            }
        }

        // Fields

        private static readonly Tabulator<SwitchVlanConfigRow> Table = new Tabulator<SwitchVlanConfigRow>(
            new[]
            {
                new ColumnDefinition<SwitchVlanConfigRow>("name", x => x.Config.Name),
                new ColumnDefinition<SwitchVlanConfigRow>("ID", x => x.Config.Id),
                new ColumnDefinition<SwitchVlanConfigRow>("current", x => x.IsCurrent.ToCheckMarkString()),
                new ColumnDefinition<SwitchVlanConfigRow>("on reboot", x => x.IsOnReboot.ToCheckMarkString()),
                new ColumnDefinition<SwitchVlanConfigRow>("port masks", x => x.Config.VlanPortMasks.Select(y => y.ToString("X")).AsString(false, false, " "))
            });

        // Nested Types

        private class SwitchVlanConfigRow
        {
            // Constructors

            private SwitchVlanConfigRow(SwitchVlanConfig config, bool isCurrent, bool isOnReboot)
            {
                Config = config;
                IsCurrent = isCurrent;
                IsOnReboot = isOnReboot;
            }

            // Methods

            public static SwitchVlanConfigRow[] FromDevice(RoutingDevice device)
            {
                // The handler's current and on-reboot configs are not cached here. They are read
                // inside the Select once per supported config.
                var handler = device.SwitchVlanConfigHandler;
                var configs = handler.SupportedSwitchVlanConfigs;

                // Each supported config becomes one row, flagged by Equals against the handler's
                // current and on-reboot configs. For example, with supported {A, B}, current A and
                // on-reboot B, A is ticked under current and B under on reboot. ToArray
                // materialises the rows, so the tabulator enumerating them does not query the
                // handler again.
                return configs == null
                    ? null
                    : configs.Select(x => new SwitchVlanConfigRow(
                        x,
                        x.Equals(handler.CurrentSwitchVlanConfig),
                        x.Equals(handler.SwitchVlanConfigOnReboot))).ToArray();
            }

            // Properties

            public SwitchVlanConfig Config { get; private set; }

            public bool IsCurrent { get; private set; }

            public bool IsOnReboot { get; private set; }
        }
    }
}
