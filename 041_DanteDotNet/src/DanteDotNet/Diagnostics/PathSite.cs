/*
 * Prints a table showing, for each device, which status handlers have received status and how many
 * query attempts each has made. ClearServer writes a legend, then builds one extra column per
 * entry of statusHandlerTypes and appends these to fixed name, state, online and complete columns.
 * Each extra column's cell comes from a HandlerColumn instance that looks up the device's handler
 * of that column's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using static PRIRORA.CmdInterp.OutputFormatting.OutputFormattingExtensions;

namespace PRIRORA.DanteDotNet.Diagnostics {
    internal static class PathSite {
        /// <summary>
        /// Maps header text to handler type. The key order sets the column order, and each
        /// HandlerColumn finds its type by the same position, which works because a Dictionary's
        /// Keys and Values enumerate in matching order.
        /// </summary>
        private static readonly Dictionary<string, Type> statusHandlerTypes = new Dictionary<string, Type> {
            {"Network Int", typeof(DeviceNetworkInterfacesHandler)},
            {"Manufacturer Ver", typeof(DeviceManufacturerVersionsHandler)},
            {"Routing Ready", typeof(DeviceRoutingReadyHandler)},
            {"Sample Rate", typeof(DeviceSampleRateHandler)},
            {"Switch Vlan", typeof(DeviceSwitchVlanConfigHandler)},
        };

        /// <summary>
        /// An unknown online state (null) is shown as not online, and a device with no handlers
        /// counts as complete, since All over an empty sequence is true.
        /// </summary>
        public static void ClearServer(IEnumerable<RoutingDevice> devices, bool tabulateFlag) {
            Console.WriteLine("Displaying Status Handler states for each device...");
            Console.WriteLine();
            Console.WriteLine("'" + true.ToCheckMarkString() + "' = Has successfully received status.");
            Console.WriteLine("(##) = Number of query attempts.");
            Console.WriteLine();

            // Add handler columns
            var handlerColumns = new List<ColumnDefinition<RoutingDevice>>();
            for (var i = 0; i < statusHandlerTypes.Count; i++) {
                // Each column gets its own object holding its index; a lambda over the for
                // variable i would capture the single loop variable and see its final value.
                var column = new HandlerColumn { index = i };
                handlerColumns.Add(new ColumnDefinition<RoutingDevice>(statusHandlerTypes.Keys.ElementAt(column.index),
                    column.GetHandlerStatus));
            }

            // Display output
            Console.WriteLine(new Tabulator<RoutingDevice>(new[] {
                new ColumnDefinition<RoutingDevice>("name", h => h.Names),
                new ColumnDefinition<RoutingDevice>("state", h => h.State),
                new ColumnDefinition<RoutingDevice>("online", h => (h.IsOnline ?? false).ToCheckMarkString()),
                new ColumnDefinition<RoutingDevice>("complete", h => h.StatusHandlers.All(h2 => h2.HasReceivedStatus).ToCheckMarkString()),
            }, handlerColumns.ToArray())
                .Tabulate(devices, tabulateFlag));
        }

        private sealed class HandlerColumn {
            public int index;

            /// <summary>
            /// Matches handlers with IsInstanceOfType, so a derived handler type also counts, and
            /// the first match wins. No match gives an empty cell; otherwise the cell shows the
            /// check-mark string for HasReceivedStatus and then the attempt count in parentheses,
            /// so a received status after 3 attempts shows the mark followed by (3).
            /// </summary>
            internal string GetHandlerStatus(RoutingDevice input) {
                var cmpType = statusHandlerTypes.Values.ElementAt(index);
                var handler =
                    input.StatusHandlers.FirstOrDefault(h => cmpType.IsInstanceOfType(h));
                return handler == null ? $"" : $"{handler.HasReceivedStatus.ToCheckMarkString()} ({handler.StatusQueryAttempts})";
            }
        }
    }
}
