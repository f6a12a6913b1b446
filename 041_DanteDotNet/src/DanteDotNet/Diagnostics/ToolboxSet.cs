/*
 * Prints a console table of routing devices with each device's name, state, online flag and
 * whether all its status handlers have received status, plus one column per entry in
 * statusHandlerTypes. A legend for the cell format is written first. Each handler column looks up
 * the device's handler of that type and shows a check-mark string with its query attempt count, or
 * leaves the cell empty when the device has no such handler.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class ToolboxSet
    {
        /// <summary>
        /// Maps column headers to handler types; adding an entry here adds a column to the table.
        /// </summary>
        private static readonly Dictionary<string, System.Type> statusHandlerTypes =
            new Dictionary<string, System.Type>
            {
                {
                    "Network Int",
                    typeof(DeviceNetworkInterfacesHandler)
                },
                {
                    "Manufacturer Ver",
                    typeof(DeviceManufacturerVersionsHandler)
                },
                {
                    "Routing Ready",
                    typeof(DeviceRoutingReadyHandler)
                },
                {
                    "Sample Rate",
                    typeof(DeviceSampleRateHandler)
                },
                {
                    "Switch Vlan",
                    typeof(DeviceSwitchVlanConfigHandler)
                },
            };

        public static void AddCommand(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            System.Console.WriteLine("Displaying Status Handler states for each device...");
            System.Console.WriteLine();
            System.Console.WriteLine(
                "'" + true.ToCheckMarkString() + "' = Has successfully received status.");
            System.Console.WriteLine("(##) = Number of query attempts.");
            System.Console.WriteLine();

            List<ColumnDefinition<RoutingDevice>> handlerColumns =
                new List<ColumnDefinition<RoutingDevice>>();
            // Keys and Values of the same Dictionary enumerate in matching order, so one position
            // pairs a header with its type.
            for (int index = 0; index < statusHandlerTypes.Count; index++)
            {
                // Copied on each pass because the lambda would otherwise capture the single loop
                // variable. That variable equals the entry count by the time the cells are
                // evaluated, which would make ElementAt throw.
                int handlerIndex = index;
                handlerColumns.Add(new ColumnDefinition<RoutingDevice>(
                    statusHandlerTypes.Keys.ElementAt(handlerIndex), device =>
                    {
                        System.Type currentType = statusHandlerTypes.Values.ElementAt(handlerIndex);

                        // IsInstanceOfType also matches subclasses of the type, and the first
                        // matching handler wins.
                        IDeviceStatusHandler handler = device.StatusHandlers.FirstOrDefault(
                            statusHandler => currentType.IsInstanceOfType(statusHandler));

                        if (handler != null)
                        {
                            return handler.HasReceivedStatus.ToCheckMarkString() + " (" +
                                   handler.StatusQueryAttempts + ")";
                        }

                        return string.Empty;
                    }
                ));
            }

            // A null IsOnline is shown as false. "complete" uses All, which is true for a device
            // that has no status handlers. The fixed columns and the handler columns go to the
            // Tabulator as two arrays, and verbose is passed through to Tabulate.
            System.Console.WriteLine(new Tabulator<RoutingDevice>(
                                         new[]
                                         {
                                             new ColumnDefinition<RoutingDevice>("name",
                                                 device => device.Names),
                                             new ColumnDefinition<RoutingDevice>("state",
                                                 device => device.State),
                                             new ColumnDefinition<RoutingDevice>("online",
                                                 device => device.IsOnline.GetValueOrDefault()
                                                     .ToCheckMarkString()),
                                             new ColumnDefinition<RoutingDevice>("complete",
                                                 device => device.StatusHandlers
                                                     .All(statusHandler => statusHandler.HasReceivedStatus)
                                                     .ToCheckMarkString()),
                                         }, handlerColumns.ToArray()).Tabulate(devices,
                verbose));
        }
    }
}
