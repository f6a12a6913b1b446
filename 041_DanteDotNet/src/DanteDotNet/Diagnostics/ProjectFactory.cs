/*
 * DisconnectNetwork prints the supported switch VLAN configurations of each given device as a
 * table. SwitchVlanConfigLine.LoadCondition turns a device's supported configurations into rows
 * flagged as current and as applied on reboot, and the shared static tabulator formats those rows.
 * A device whose handler reports no supported configurations gets a one-line notice instead.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class ProjectFactory
    {
        /// <summary>
        /// There is one column per row property. Port masks print in hexadecimal joined by spaces,
        /// so masks 3 and 255 show as "3 FF".
        /// </summary>
        private static readonly Tabulator<SwitchVlanConfigLine> tabulator = new Tabulator<SwitchVlanConfigLine>(
            new ColumnDefinition<SwitchVlanConfigLine>("name", line => line.Config.Name),
            new ColumnDefinition<SwitchVlanConfigLine>("ID", line => line.Config.Id),
            new ColumnDefinition<SwitchVlanConfigLine>("current", line => line.IsCurrent.ToCheckMarkString()),
            new ColumnDefinition<SwitchVlanConfigLine>("on reboot", line => line.IsOnReboot.ToCheckMarkString()),
            new ColumnDefinition<SwitchVlanConfigLine>("port masks", line => line.Config.VlanPortMasks.Select(i => i.ToString("X")).AsString(false, false, " ")));


        public static void DisconnectNetwork(IEnumerable<RoutingDevice> devices,
            bool tabulateOption)
        {
            // The projection is lazy, so each device's configurations are loaded only when the
            // loop reaches that device.
            foreach (var group in devices.Select(i => new
            {
                device = i,
                configs = SwitchVlanConfigLine.LoadCondition(i)
            }))
            {
                if (group.configs == null)
                {
                    Console.WriteLine("No switch VLAN configurations available for {0}.",
                        group.device);
                    continue;
                }

                Console.WriteLine(
                    "Switch VLAN configuration for {0}:",
                    group.device);
                Console.WriteLine(tabulator.Tabulate(group.configs, tabulateOption));
            }
        }

        private class SwitchVlanConfigLine
        {
            public SwitchVlanConfig Config { get; private set; }
            public bool IsCurrent { get; private set; }
            public bool IsOnReboot { get; private set; }

            private SwitchVlanConfigLine(SwitchVlanConfig config,
                bool isCurrent, bool isOnReboot)
            {
                Config = config;
                IsCurrent = isCurrent;
                IsOnReboot = isOnReboot;
            }

            public static SwitchVlanConfigLine[] LoadCondition(RoutingDevice device)
            {
                DeviceSwitchVlanConfigHandler handler = device.SwitchVlanConfigHandler;
                SwitchVlanConfig[] loadedConfigs = handler.SupportedSwitchVlanConfigs;
                if (loadedConfigs == null)
                    return null;
                // Each row's flags come from Equals against the handler's current and on-reboot
                // configurations. One row can carry both flags, and every row has a flag clear if
                // that configuration is not among the supported ones.
                return loadedConfigs.Select(config => new SwitchVlanConfigLine(config,
                    config.Equals(handler.CurrentSwitchVlanConfig),
                    config.Equals(handler.SwitchVlanConfigOnReboot))).ToArray();
            }
        }
    }
}
