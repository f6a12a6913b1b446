/*
 * Prints, for each routing device, the switch VLAN configurations it supports as a table, marking
 * which one is current and which will apply after reboot. ReplaceDomain pairs each device with the
 * array built by ConfigInfo.FromDevice and prints either a "none available" line or a header
 * followed by the tabulated rows. The static tabulator turns each ConfigInfo into five columns.
 * Devices are processed one at a time as the loop advances, so each device's handler is queried
 * just before its output is printed.
 */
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
    /// Command to print all the switch VLAN configurations of known Dante devices.
    /// </summary>
    internal static class QueueFactory
    {
        #region Private Fields

        /// <summary>
        /// Tabulator for printing switch VLAN configuration info.
        /// </summary>
        private static readonly Tabulator<ConfigInfo> tabulator =
            new Tabulator<ConfigInfo>(new[]
                                   {
                                       new ColumnDefinition<ConfigInfo>("name", o => o.Config.Name),
                                       new ColumnDefinition<ConfigInfo>("ID", o => o.Config.Id),
                                       new ColumnDefinition<ConfigInfo>("current", o => o.IsCurrent.ToCheckMarkString()),
                                       new ColumnDefinition<ConfigInfo>("on reboot", o => o.IsOnReboot.ToCheckMarkString()),
                                       new ColumnDefinition<ConfigInfo>("port masks", o => o.Config.VlanPortMasks.Select(p => p.ToString("X")).AsString(false, false, " "))
                                   });

        #endregion

        #region Public Methods

        /// <summary>
        /// Print the switch VLAN configuration for all the known Dante devices.
        /// </summary>
        public static void ReplaceDomain(IEnumerable<RoutingDevice> devices, bool tabulateOption)
        {
            // FromDevice runs inside the Select, so a device's configurations are read only when
            // the loop reaches that device.
            foreach (var entry in devices.Select(l => new ProjectConverter<RoutingDevice, ConfigInfo[]>(l, ConfigInfo.FromDevice(l))))
            {
                // A null array means the handler reported no supported configurations. An empty
                // array still takes the else branch and prints a header with an empty table.
                if (entry.configs == null)
                {
                    Console.WriteLine("No switch VLAN configurations available for {0}.", entry.device);
                }
                else
                {
                    Console.WriteLine("Switch VLAN configuration for {0}:", entry.device);
                    // tabulateOption is passed straight to the tabulator, so the same rows can be
                    // rendered in whichever layouts Tabulate supports.
                    Console.WriteLine(tabulator.Tabulate(entry.configs, tabulateOption));
                }
            }
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Class holding switch VLAN configuration information.
        /// </summary>
        private class ConfigInfo
        {
            #region Private Fields

            /// <summary>
            /// The fields are set once in the private constructor and then exposed read-only,
            /// because the property setters are private.
            /// </summary>
            private SwitchVlanConfig config;
            private bool isCurrent;
            private bool isOnReboot;

            #endregion

            #region Constructors

            private ConfigInfo(SwitchVlanConfig config, bool isCurrent, bool isOnReboot)
            {
                Config = config;
                IsCurrent = isCurrent;
                IsOnReboot = isOnReboot;
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// Returns null only when SupportedSwitchVlanConfigs is null. Otherwise it returns one
            /// ConfigInfo per supported configuration, in the handler's order.
            /// </summary>
            public static ConfigInfo[] FromDevice(RoutingDevice device)
            {
                var handler = device.SwitchVlanConfigHandler;
                var configs = handler.SupportedSwitchVlanConfigs;

                if (configs == null)
                {
                    return null;
                }

                // The flags come from Equals against the handler's current and on-reboot
                // configurations. One entry can be both current and on-reboot. If neither
                // reference matches any supported config, every row shows both flags false.
                return configs.Select(c => new ConfigInfo(c,
                                                          c.Equals(handler.CurrentSwitchVlanConfig),
                                                          c.Equals(handler.SwitchVlanConfigOnReboot))).ToArray();
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// Holds the configuration whose name, ID and port masks fill the table. Each port mask
            /// is formatted with "X", so 255 prints as FF.
            /// </summary>
            public SwitchVlanConfig Config
            {
                get
                {
                    return config;
                }
                private set
                {
                    this.config = value;
                }
            }

            public bool IsCurrent
            {
                get
                {
                    return isCurrent;
                }
                private set
                {
                    this.isCurrent = value;
                }
            }

            public bool IsOnReboot
            {
                get
                {
                    return isOnReboot;
                }
                private set
                {
                    this.isOnReboot = value;
                }
            }

            #endregion
        }

        #endregion
    }
}
