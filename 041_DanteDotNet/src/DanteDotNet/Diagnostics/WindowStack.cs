/*
 * Prints a console table showing, for each device, its name, state, online flag, whether all its
 * status handlers have received status, and one column per known status handler type. The
 * dictionary maps each column heading to a handler type. Each handler column finds the device's
 * first handler that is an instance of that type and shows its received-status check mark followed
 * by its query attempt count. A legend explaining the cell format is printed before the table.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteDotNet.Routing;

    internal static class WindowStack
    {
        /// <summary>
        /// Entry order here sets the order of the handler columns; each key is the heading and each
        /// value is the handler type matched for that column.
        /// </summary>
        private static readonly Dictionary<string, Type> statusHandlerTypes =
            new Dictionary<string, Type>
        {
            { "Network Int",     typeof(DeviceNetworkInterfacesHandler)   },
            { "Manufacturer Ver", typeof(DeviceManufacturerVersionsHandler) },
            { "Routing Ready",   typeof(DeviceRoutingReadyHandler)        },
            { "Sample Rate",     typeof(DeviceSampleRateHandler)          },
            { "Switch Vlan",     typeof(DeviceSwitchVlanConfigHandler)    },
        };

        public static void ReplaceBuilder(IEnumerable<RoutingDevice> devices, bool tabulateOption)
        {
            Console.WriteLine("Displaying Status Handler states for each device...");

            Console.WriteLine();
            Console.WriteLine($"'{true.ToCheckMarkString()}' = Has successfully received status.");
            Console.WriteLine("(##) = Number of query attempts.");
            Console.WriteLine();

            var handlerColumns = new List<ColumnDefinition<RoutingDevice>>();

            // Keys and Values enumerate in matching order for an unchanged dictionary, so
            // ElementAt at the same position yields a heading and its handler type together.
            for (var index = 0; index < statusHandlerTypes.Count; index++)
            {
                // The for variable is shared across iterations, so it is copied into a local;
                // without this every lambda would see the final index and ElementAt would throw.
                int columnIndex = index;

                handlerColumns.Add
                    (new ColumnDefinition<RoutingDevice>
                         (statusHandlerTypes.Keys.ElementAt(columnIndex),
				          x =>
				              {
				                  var handlerType = statusHandlerTypes.Values.ElementAt(columnIndex);
				                  // IsInstanceOfType also matches subclasses of the handler type,
				                  // and only the first matching handler is shown.
				                  var handler = x.StatusHandlers.FirstOrDefault(h => handlerType.IsInstanceOfType(h));

				                  // A device with no handler of this type gets an empty cell, e.g.
				                  // a handler that has received status after 3 attempts shows the
				                  // check mark followed by " (3)".
				                  return handler != null
				                             ? handler.HasReceivedStatus.ToCheckMarkString() +
				                               " (" +
				                               handler.StatusQueryAttempts +
				                               ")"
				                             : "";
				              }));
            }

            Console.WriteLine
                (new Tabulator<RoutingDevice>
                     (new[]
                          {
                              new ColumnDefinition<RoutingDevice>
                                  ("name", x => x.Names),
                              new ColumnDefinition<RoutingDevice>
                                  ("state", x => x.State),
                              new ColumnDefinition<RoutingDevice>
                                  ("online", x => (x.IsOnline ?? false).ToCheckMarkString()),
                              new ColumnDefinition<RoutingDevice>
                                  ("complete", x => x.StatusHandlers.All(y => y.HasReceivedStatus)
                                          .ToCheckMarkString())
                          },
                      handlerColumns.ToArray())
                    .Tabulate(devices, tabulateOption));
        }
    }
}
