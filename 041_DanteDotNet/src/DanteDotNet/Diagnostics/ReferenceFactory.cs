/*
 * Prints a console table of routing devices showing each device's name, state, online flag and
 * whether all its status handlers have received status. It adds one column per known status
 * handler type, showing a check mark and that handler's query attempt count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class ReferenceFactory
    {
        /// <summary>
        /// Maps each column heading to a handler type, and each entry becomes one column. Keys and
        /// Values enumerate in matching order, so ElementAt with the same index pairs a heading
        /// with its type.
        /// </summary>
        private static readonly Dictionary<string, Type> statusHandlerTypes = new Dictionary<string, Type>
        {
            { "Network Int", typeof(DeviceNetworkInterfacesHandler) },
            { "Manufacturer Ver", typeof(DeviceManufacturerVersionsHandler) },
            { "Routing Ready", typeof(DeviceRoutingReadyHandler) },
            { "Sample Rate", typeof(DeviceSampleRateHandler) },
            { "Switch Vlan", typeof(DeviceSwitchVlanConfigHandler) }
        };

        public static void SaveStream(IEnumerable<RoutingDevice> devices,
            bool tabulateOption)
        {
            System.Console.WriteLine("Displaying Status Handler states for each device...");
            System.Console.WriteLine();
            System.Console.WriteLine("'" + true.ToCheckMarkString() + "' = Has successfully received status.");
            System.Console.WriteLine("(##) = Number of query attempts.");
            System.Console.WriteLine();

            var columnDefinitions = new List<ColumnDefinition<RoutingDevice>>();

            for (var i = 0; i < statusHandlerTypes.Count; i++)
            {
                // Copies the loop variable because a for-loop variable is shared across
                // iterations. Capturing i directly would leave every selector with i equal to
                // Count, and ElementAt would throw.
                var index = i;
                columnDefinitions.Add(new ColumnDefinition<RoutingDevice>(
                    statusHandlerTypes.Keys.ElementAt(index),
                    device =>
                    {
                        var handlerType = statusHandlerTypes.Values.ElementAt(index);
                        // IsInstanceOfType also matches derived handler types. The first match
                        // wins, and a device that lacks the handler shows an empty cell.
                        var statusHandler = device.StatusHandlers.FirstOrDefault(h => handlerType.IsInstanceOfType(h));

                        return statusHandler != null
                            ? statusHandler.HasReceivedStatus.ToCheckMarkString() + " (" +
                              statusHandler.StatusQueryAttempts + ")"
                            : "";
                    }));
            }

            // The 'complete' column is true for a device with no status handlers, since All on an
            // empty sequence returns true, and a null IsOnline shows as not online.
            System.Console.WriteLine(new Tabulator<RoutingDevice>(
                    new[]
                    {
                        new ColumnDefinition<RoutingDevice>("name",
                            d => d.Names),
                        new ColumnDefinition<RoutingDevice>("state",
                            d => d.State),
                        new ColumnDefinition<RoutingDevice>("online",
                            d => d.IsOnline.GetValueOrDefault().ToCheckMarkString()),
                        new ColumnDefinition<RoutingDevice>("complete",
                            d => d.StatusHandlers.All(
                                h => h.HasReceivedStatus).ToCheckMarkString())
                    },
                    columnDefinitions.ToArray())
                .Tabulate(devices, tabulateOption));
        }
    }
}
