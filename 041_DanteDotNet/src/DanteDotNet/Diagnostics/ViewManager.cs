/*
 * Prints one console table of routing devices showing name, state, online flag, whether all of the
 * device's status handlers have received status, and one column per listed status handler type
 * with its received flag and query-attempt count. The header-to-type map drives the handler
 * columns, which are built in map order and passed after the fixed columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{

    internal static class ViewManager
    {

        /// <summary>
        /// Each header is paired with the handler type looked up in a device's StatusHandlers;
        /// adding an entry here adds a column.
        /// </summary>
        private static readonly Dictionary<string, Type> statusHandlerColumns = new Dictionary<string, Type> {
            { "Network Int",      typeof(DeviceNetworkInterfacesHandler)   },
            { "Manufacturer Ver", typeof(DeviceManufacturerVersionsHandler)},
            { "Routing Ready",    typeof(DeviceRoutingReadyHandler)        },
            { "Sample Rate",      typeof(DeviceSampleRateHandler)          },
            { "Switch Vlan",      typeof(DeviceSwitchVlanConfigHandler)    },
        };

        public static void FindStore(IEnumerable<RoutingDevice> devices, bool extended)
        {
            Console.WriteLine("Displaying Status Handler states for each device...");
            Console.WriteLine();
            Console.WriteLine("'" + true.ToCheckMarkString() + "' = Has successfully received status.");
            Console.WriteLine($"(##) = Number of query attempts.");
            Console.WriteLine();

            var handlerColumns = new List<ColumnDefinition<RoutingDevice>>();

            for (int i = 0; i < ViewManager.statusHandlerColumns.Count; i++)
            {
                // Copy of i for the lambda. A for-loop variable is shared across iterations, so
                // without this copy every cell would read i after the loop, equal to Count, and
                // ElementAt would throw.
                int columnIndex = i;
                handlerColumns.Add(new ColumnDefinition<RoutingDevice>(ViewManager.statusHandlerColumns.Keys.ElementAt(columnIndex),
                    device =>
                        {
                            var type = ViewManager.statusHandlerColumns.Values.ElementAt(columnIndex);
                            // Matches by IsInstanceOfType, so derived handler types count too. If
                            // a device has no matching handler, the cell is empty.
                            var handler = device.StatusHandlers.FirstOrDefault(h => type.IsInstanceOfType(h));
                            return handler != null ? $"{handler.HasReceivedStatus.ToCheckMarkString()} ({handler.StatusQueryAttempts})" : "";
                        }));
            }

            // A null IsOnline shows as false through GetValueOrDefault. A device with no status
            // handlers shows as complete, because All returns true on an empty set. The extended
            // flag is passed straight through to Tabulate.
            Console.WriteLine(new Tabulator<RoutingDevice>(
                        new[]
                        {
                            new ColumnDefinition<RoutingDevice>("name", device => device.Names),
                            new ColumnDefinition<RoutingDevice>("state", device => device.State),
                            new ColumnDefinition<RoutingDevice>("online", device => device.IsOnline.GetValueOrDefault().ToCheckMarkString()),
                            new ColumnDefinition<RoutingDevice>("complete", device => device.StatusHandlers.All(h => h.HasReceivedStatus).ToCheckMarkString())
                        },
                        handlerColumns.ToArray())
                .Tabulate(devices, extended));
        }
    }
}
