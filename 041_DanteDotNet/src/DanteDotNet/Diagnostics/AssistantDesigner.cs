/*
 * Prints, for each given routing device, a table of the switch VLAN configurations it supports,
 * marking which one is active now and which one applies after reboot. ExtractControl pairs each
 * device with the rows built by ImageAttribute.InsertXmlFile, which wraps each supported
 * configuration with two flags found by comparing it against the device's handler. The shared
 * Tabulator renders the rows as columns for name, ID, the two check marks and hexadecimal port
 * masks. A device whose handler reports a null list gets a one-line message instead of a table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class AssistantDesigner
    {
        /// <summary>
        /// One table row: a configuration, plus whether it equals the current configuration and the
        /// on-reboot configuration. Rows are built only through InsertXmlFile.
        /// </summary>
        private class ImageAttribute
        {
            private ImageAttribute(SwitchVlanConfig config, bool isCurrent, bool isOnReboot)
            {
                Config = config;
                IsCurrent = isCurrent;
                IsOnReboot = isOnReboot;
            }

            private sealed class ProjectManager
            {
                /// <summary>
                /// Both flags come from Equals, so a configuration equal to both the current and
                /// the reboot setting shows two check marks.
                /// </summary>
                internal ImageAttribute ExtractControl(SwitchVlanConfig config)
                {
                    return new ImageAttribute(config, config.Equals(this.config.CurrentSwitchVlanConfig), config.Equals(this.config.SwitchVlanConfigOnReboot));
                }

                public DeviceSwitchVlanConfigHandler config;
            }

            public static ImageAttribute[] InsertXmlFile(RoutingDevice device)
            {
                var projectManager = new ProjectManager();
                projectManager.config = device.SwitchVlanConfigHandler;

                SwitchVlanConfig[] configs = projectManager.config.SupportedSwitchVlanConfigs;
                // A null list means the device offers no configurations. The caller prints a
                // message for it rather than an empty table.
                if (configs == null)
                    return null;

                return (from config in configs
                        select projectManager.ExtractControl(config)).ToArray();
            }

            public SwitchVlanConfig Config
            {
                get { return config; }
                private set { config = value;}
            }

            public bool IsCurrent
            {
                get { return isCurrent; }
                private set { isCurrent = value;}
            }

            public bool IsOnReboot
            {
                get { return isOnReboot; }
                private set { isOnReboot = value; }
            }

            private SwitchVlanConfig config;
            private bool isCurrent;
            private bool isOnReboot;
        }

        /// <summary>
        /// The column order here is the printed column order. Port masks are joined by single
        /// spaces, so masks 255 and 4096 print as "FF 1000".
        /// </summary>
        private static readonly Tabulator<ImageAttribute> outputID = new Tabulator<ImageAttribute>
            (
                new ColumnDefinition<ImageAttribute>("name", i => i.Config.Name),
                new ColumnDefinition<ImageAttribute>("ID", i => i.Config.Id),
                new ColumnDefinition<ImageAttribute>("current", i => i.IsCurrent.ToCheckMarkString()),
                new ColumnDefinition<ImageAttribute>("on reboot", i => i.IsOnReboot.ToCheckMarkString()),
                new ColumnDefinition<ImageAttribute>("port masks", i => i.Config.VlanPortMasks.Select(MaskToString).AsString(false, false, " "))
            );

        private static string MaskToString(ushort mask)
        {
            return mask.ToString("X");
        }

        public static void ExtractControl(IEnumerable<RoutingDevice> devices, bool firstLog)
        {
            // Each device is paired with its rows before printing, and firstLog is passed
            // unchanged to Tabulate for every device's table.
            foreach (DirectoryTable<RoutingDevice, ImageAttribute[]> resultsTable in devices.Select(device => new DirectoryTable<RoutingDevice, ImageAttribute[]>(device, ImageAttribute.InsertXmlFile(device))))
            {
                if (resultsTable.configs == null)
                    Console.WriteLine("No switch VLAN configurations available for {0}.", resultsTable.device);
                else
                {
                    Console.WriteLine("Switch VLAN configuration for {0}:", resultsTable.device);
                    Console.WriteLine(outputID.Tabulate(resultsTable.configs, firstLog));
                }
            }
        }
    }
}
