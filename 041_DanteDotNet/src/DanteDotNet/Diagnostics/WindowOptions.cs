/*
 * Prints one console table row per device, showing name, state, online flag and whether every
 * status handler has received status. One extra column per entry in a fixed handler map shows a
 * check mark and the query attempt count. A device with no status handlers counts as complete,
 * because All is true on an empty set, and a null IsOnline is shown as false.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics {
	// dump detailed device status
	static class WindowOptions {
		/// <summary>
		/// Column heading mapped to the handler type whose state that column shows.
		/// </summary>
		private static readonly Dictionary<string, Type> statusHandlerTypes =
			new Dictionary<string, Type> {
				{ "Network Int", typeof(DeviceNetworkInterfacesHandler) },
				{ "Manufacturer Ver", typeof(DeviceManufacturerVersionsHandler) },
				{ "Routing Ready", typeof(DeviceRoutingReadyHandler) },
				{ "Sample Rate", typeof(DeviceSampleRateHandler) },
				{ "Switch Vlan", typeof(DeviceSwitchVlanConfigHandler) },
			};

		// display all known Dante device status
		public static void PublishLine(IEnumerable<RoutingDevice> devices, bool includeHeader) {
			Console.WriteLine("Displaying Status Handler states for each device...");
			Console.WriteLine();
			Console.WriteLine("'" + true.ToCheckMarkString() + "' = Has successfully received status.");
			Console.WriteLine("(##) = Number of query attempts.");
			Console.WriteLine();
			// set headers for all status handlers
			var handlerColumns = new List<ColumnDefinition<RoutingDevice>>();
			// Keys and Values of an unchanged dictionary enumerate in matching order, so the same
			// position pairs each heading with its type.
			for (var index = 0; index < statusHandlerTypes.Count; index++) {
				// Copied into a local so each lambda keeps its own position instead of sharing the
				// loop variable.
				var handlerIndex = index;
				handlerColumns.Add(new ColumnDefinition<RoutingDevice>(statusHandlerTypes.Keys.ElementAt(handlerIndex), device => {
					var handlerType = statusHandlerTypes.Values.ElementAt(handlerIndex);
					// Takes the first handler that is of this type or derived from it.
					var handler = device.StatusHandlers.FirstOrDefault(candidate => handlerType.IsInstanceOfType(candidate));
					if (handler != null) {
						return $"{handler.HasReceivedStatus.ToCheckMarkString()} ({handler.StatusQueryAttempts})";
					}
					// A device without a handler of this type gets an empty cell.
					return "";
				}));
			}

			// make the table
			Console.WriteLine(new Tabulator<RoutingDevice>(new[] {
				new ColumnDefinition<RoutingDevice>("name", instance => instance.Names),
				new ColumnDefinition<RoutingDevice>("state", instance => instance.State),
				new ColumnDefinition<RoutingDevice>("online", instance => instance.IsOnline.GetValueOrDefault().ToCheckMarkString()),
				new ColumnDefinition<RoutingDevice>("complete", instance => instance.StatusHandlers.All(handler => handler.HasReceivedStatus).ToCheckMarkString())
			}, handlerColumns.ToArray()).Tabulate(devices, includeHeader));
		}
	}
}
