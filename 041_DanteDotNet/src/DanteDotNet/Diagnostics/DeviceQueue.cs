using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Prints the switch VLAN configurations supported by devices.
    /// </summary>
    internal static class DeviceQueue
    {
        /// <summary>
        /// The table is built once and shared by every call; each column reads one property of a
        /// VlanConfigInfo row.
        /// </summary>
        private static readonly Tabulator<VlanConfigInfo> ConfigTable =
            new Tabulator<VlanConfigInfo>(new[]
            {
                new ColumnDefinition<VlanConfigInfo>("name", l => l.Config.Name),
                new ColumnDefinition<VlanConfigInfo>("ID", l => l.Config.Id),
                new ColumnDefinition<VlanConfigInfo>("current", l => l.IsCurrent.ToCheckMarkString()),
                new ColumnDefinition<VlanConfigInfo>("on reboot", l => l.IsOnReboot.ToCheckMarkString()),
                new ColumnDefinition<VlanConfigInfo>("port masks",
                    l => l.Config.VlanPortMasks.Select(i => i.ToString("X")).AsString(false, false, " "))
            });

        /// <summary>
        ///     Outputs the switch VLAN configurations of the given devices.
        /// </summary>
        /// <param name="devices">the devices</param>
        /// <param name="tabulateOption">option passed on to the table output</param>
        public static void ReplaceBuilder(IEnumerable<RoutingDevice> devices, bool tabulateOption)
        {
            // Output the configurations.
            foreach (var entry in devices.Select(l => new
            {
                device = l,
                configs = VlanConfigInfo.FromDevice(l)
            }))
                if (entry.configs == null)
                {
                    // A null list means the device reports no supported configurations, which is
                    // distinct from an empty table.
                    Console.WriteLine("No switch VLAN configurations available for {0}.", entry.device);
                }
                else
                {
                    Console.WriteLine("Switch VLAN configuration for {0}:", entry.device);

                    // An empty array still reaches here and is passed to the tabulator as it is.
                    Console.WriteLine(ConfigTable.Tabulate(entry.configs, tabulateOption));
                }
        }

        /// <summary>
        /// One row per supported configuration, with flags marking whether it is the current or the
        /// on-reboot one.
        /// </summary>
        private class VlanConfigInfo
        {
            private VlanConfigInfo(SwitchVlanConfig config, bool isCurrent, bool isOnReboot)
            {
                Config = config;
                IsCurrent = isCurrent;
                IsOnReboot = isOnReboot;
            }

            /// <summary>
            ///     Gets switch VLAN configurations supported by the device from the device.
            /// </summary>
            /// <param name="device">the device</param>
            /// <returns>the configurations</returns>
            public static VlanConfigInfo[] FromDevice(RoutingDevice device)
            {
                var handler = device.SwitchVlanConfigHandler;

                // Null here means the device has not reported its configurations; the caller
                // prints a message instead of a table.
                var configs = handler.SupportedSwitchVlanConfigs;

                if (configs == null) return null;

                // Matching uses Equals against the handler's current and on-reboot configurations,
                // so one row can carry both flags, and none if neither matches.
                return configs.Select(c => new VlanConfigInfo(c, c.Equals(handler.CurrentSwitchVlanConfig),
                    c.Equals(handler.SwitchVlanConfigOnReboot))).ToArray();
            }

            /// <summary>
            ///     The configuration.
            /// </summary>
            public SwitchVlanConfig Config { get; private set; }

            /// <summary>
            ///     Gets whether the configuration is the current configuration.
            /// </summary>
            public bool IsCurrent { get; private set; }

            /// <summary>
            ///     Gets whether the configuration is on-reboot.
            /// </summary>
            public bool IsOnReboot { get; private set; }
        }
    }
}
