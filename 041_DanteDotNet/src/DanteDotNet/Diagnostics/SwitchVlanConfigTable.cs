using System.Linq;
using System.Collections.Generic;
using System;
using SolteRen.ConMon;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics {
    /// <summary>
    /// Outputs supported and available VLAN Switch configurations.
    /// </summary>
    internal static class SwitchVlanConfigTable {
        /// <remarks>This class exists because multiple columns will be populated by the same
        /// <see cref="SwitchVlanConfig"/> object.</remarks>
        private class SwitchVlanConfigInfo {
            /// <summary>
            /// Initializes a new instance of the <see cref="SwitchVlanConfigInfo"/> class.
            /// </summary>
            /// <param name="config">The switch VLAN config.</param>
            /// <param name="isCurrent">If set to <c>true</c> is the current switch VLAN config on the device in question.</param>
            /// <param name="isOnReboot">If set to <c>true</c> is the switch VLAN config that the device will use on next reboot.</param>
            private SwitchVlanConfigInfo(SwitchVlanConfig config, bool isCurrent, bool isOnReboot)
            {
                Config = config;
                IsCurrent = isCurrent;
                IsOnReboot = isOnReboot;
            }

            /// <summary>
            /// Gets or sets the switch VLAN config.
            /// </summary>
            /// <value>The switch VLAN config.</value>
            public SwitchVlanConfig Config { get; private set; }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is the current switch VLAN config on the device in question.
            /// </summary>
            /// <value><c>true</c> if this instance is current; otherwise, <c>false</c>.</value>
            public bool IsCurrent { get; private set; }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is the switch VLAN config that the device will use on next reboot.
            /// </summary>
            /// <value><c>true</c> if this instance is on reboot; otherwise, <c>false</c>.</value>
            public bool IsOnReboot { get; private set; }

            /// <summary>
            /// Returns null, not an empty array, when the device reports no supported configs, so
            /// that Print can tell "nothing available" apart from an empty table.
            /// </summary>
            public static SwitchVlanConfigInfo[] FromDevice(RoutingDevice device)
            {
                DeviceSwitchVlanConfigHandler handler = device.SwitchVlanConfigHandler;
                SwitchVlanConfig[] ConfigList = handler.SupportedSwitchVlanConfigs;
                if (ConfigList == null) {
                    return null;
                }
                return ConfigList.Select((config) => {
                    // Each supported config is compared with Equals against the current and
                    // on-reboot configs, so both flags rely on that equality; a config can be both
                    // current and on reboot at once.
                    return new SwitchVlanConfigInfo(config, config.Equals(handler.CurrentSwitchVlanConfig), config.Equals(handler.SwitchVlanConfigOnReboot));
                }).ToArray();
            }
        }

        /// <summary>
        /// This table passes a single column set, unlike the device tables that split the columns
        /// into basic and verbose sets.
        /// </summary>
        private static readonly Tabulator<SwitchVlanConfigInfo>
            tabulator = new Tabulator<SwitchVlanConfigInfo>(
            new ColumnDefinition<SwitchVlanConfigInfo>(
                "name", (config) => { return config.Config.Name; }),
            new ColumnDefinition<SwitchVlanConfigInfo>(
                "ID", (config) => { return config.Config.Id; }),
            new ColumnDefinition<SwitchVlanConfigInfo>(
                "current", (config) => { return config.IsCurrent.ToCheckMarkString(); }),
            new ColumnDefinition<SwitchVlanConfigInfo>(
                "on reboot", (config) => { return config.IsOnReboot.ToCheckMarkString(); }),
            new ColumnDefinition<SwitchVlanConfigInfo>(
                "port masks", (config) => { return config.Config.VlanPortMasks.Select((mask) => { return mask.ToString("X"); }).AsString(false, false, " "); })
        );

        /// <summary>
        /// Prints a separate table for each device, or a one-line notice when the device has no
        /// config list.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool verbose) {
            foreach (var vlanData in devices.Select((device) => { return new { device, configs = SwitchVlanConfigInfo.FromDevice(device) }; })) {
                if (vlanData.configs == null) {
                    Console.WriteLine("No switch VLAN configurations available for {0}.",
                        vlanData.device);
                    continue;
                }
                Console.WriteLine("Switch VLAN configuration for {0}:", vlanData.device);
                Console.WriteLine(tabulator.Tabulate(vlanData.configs, verbose));
            }
        }
    }
}
