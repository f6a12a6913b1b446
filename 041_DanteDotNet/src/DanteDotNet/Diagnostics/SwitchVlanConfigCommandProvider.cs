/*
 * Lists, for each routing device, the switch VLAN configurations it supports, marking the one
 * active now and the one set for the next reboot. Each device becomes an array of items that pair
 * a configuration with those two flags, found with Equals against the handler's current and
 * on-reboot configurations. A device with no supported list gets a one-line message instead of a
 * table.
 */
using PRIRORA.DanteDotNet.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class SwitchVlanConfigCommandProvider
    {
        /// <summary>
        /// Read-only row type for the table. The constructor is private, so instances come only
        /// from FromDevice.
        /// </summary>
        private class SwitchVlanConfigItem
        {
            private SwitchVlanConfigItem(SwitchVlanConfig config, bool isCurrent, bool isOnReboot)
            {
                Config = config;
                IsCurrent = isCurrent;
                IsOnReboot = isOnReboot;
            }
            
            public static SwitchVlanConfigItem[] FromDevice(RoutingDevice routingDevice)
            {
                var device = routingDevice.SwitchVlanConfigHandler;
                var config = device.SupportedSwitchVlanConfigs;
                // Returns null rather than an empty array when the handler has no supported list,
                // and PrintSwitchVlanConfigs uses that null to choose the message. If the list
                // holds equal configurations, more than one item can be flagged current.
                return config == null ? null : config.Select(p => new SwitchVlanConfigItem(
                    p,
                    p.Equals(device.CurrentSwitchVlanConfig),
                    p.Equals(device.SwitchVlanConfigOnReboot))).ToArray();
            }

            public SwitchVlanConfig Config { get; private set; }

            public bool IsCurrent { get; private set; }

            public bool IsOnReboot { get; private set; }
        }
        
        private static readonly Tabulator<SwitchVlanConfigItem> tabulator = new Tabulator<SwitchVlanConfigItem>
        (
            new ColumnDefinition<SwitchVlanConfigItem>("name", p => p.Config.Name),
            new ColumnDefinition<SwitchVlanConfigItem>("ID", p => p.Config.Id),
            new ColumnDefinition<SwitchVlanConfigItem>("current", p => p.IsCurrent.ToCheckMarkString()),
            new ColumnDefinition<SwitchVlanConfigItem>("on reboot", p => p.IsOnReboot.ToCheckMarkString()),
            new ColumnDefinition<SwitchVlanConfigItem>("port masks", p => p.Config.VlanPortMasks.Select(v => v.ToString("X")).AsString(false, false, " "))
        );

        public static void PrintSwitchVlanConfigs(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            // Each device is paired with its items, so the header line can name the device next to
            // its table.
            foreach (var configs in devices.Select(d => new DockingPaneToken<RoutingDevice, SwitchVlanConfigItem[]>(d, SwitchVlanConfigItem.FromDevice(d))))
            {
                if (configs.configs == null)
                    Console.WriteLine("No switch VLAN configurations available for {0}.", configs.device);
                else
                {
                    Console.WriteLine("Switch VLAN configuration for {0}:", configs.device);
                    Console.WriteLine(tabulator.Tabulate(configs.configs, verbose));
                }
            }
        }
    }
}
