/*
 * Prints a console table showing each device's status-handler progress. The dictionary maps column
 * headers to handler types. DisconnectNetwork prints a legend, then builds one column per entry.
 * Each cell finds the device's first handler of that type and shows whether it has received status
 * and how many query attempts it made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class AssistantLayout
	{
		/// <summary>
		/// Column order follows this dictionary's enumeration order. Keys and Values are read by
		/// the same index, and a Dictionary enumerates both in matching order.
		/// </summary>
		private static readonly Dictionary<string, Type> StatusHandlerTypes = new Dictionary<string, Type>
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
			}
		};

		public static void DisconnectNetwork(IEnumerable<RoutingDevice> devices, bool tabulateFlag)
		{
			Console.WriteLine("Displaying Status Handler states for each device...");
			Console.WriteLine();
			Console.WriteLine("'" + true.ToCheckMarkString() + "' = Has succesfully recieved status.");
			Console.WriteLine("(##) = Number of query attempts.");
			Console.WriteLine();
			List<ColumnDefinition<RoutingDevice>> list = new List<ColumnDefinition<RoutingDevice>>();
			for (int i = 0; i < AssistantLayout.StatusHandlerTypes.Count; i++)
			{
				// This copy is needed because the lambda runs later, inside Tabulate. Capturing i
				// directly would see its final value, equal to Count, and ElementAt would throw.
				int index = i;
				list.Add(new ColumnDefinition<RoutingDevice>(AssistantLayout.StatusHandlerTypes.Keys.ElementAt(index), new ColumnDefinition<RoutingDevice>.SelectValue(device =>
				{
					Type handlerType = AssistantLayout.StatusHandlerTypes.Values.ElementAt(index);
					// IsInstanceOfType also matches subclasses of the handler type. When several
					// handlers match, only the first is reported.
					IDeviceStatusHandler deviceStatusHandler = device.StatusHandlers.FirstOrDefault(handler => handlerType.IsInstanceOfType(handler));
					if (deviceStatusHandler != null)
					{
						return deviceStatusHandler.HasReceivedStatus.ToCheckMarkString() + " (" + deviceStatusHandler.StatusQueryAttempts + ")";
					}
					// A device with no handler of this type gets a blank cell instead of a mark
					// and count.
					return "";
				})));
			}
			// 'online' treats a null IsOnline as false. 'complete' needs every handler to have
			// status or be optional, so a device with no handlers counts as complete.
			Console.WriteLine(new Tabulator<RoutingDevice>(new ColumnDefinition<RoutingDevice>[] { new ColumnDefinition<RoutingDevice>("name", (RoutingDevice device) => device.Names), new ColumnDefinition<RoutingDevice>("state", (RoutingDevice device) => device.State), new ColumnDefinition<RoutingDevice>("online", (RoutingDevice device) => (device.IsOnline ?? false).ToCheckMarkString()), new ColumnDefinition<RoutingDevice>("complete", (RoutingDevice device) => device.StatusHandlers.All((IDeviceStatusHandler handler) => handler.HasReceivedStatus || handler.IsOptional).ToCheckMarkString()) }, list.ToArray()).Tabulate(devices, tabulateFlag));
		}
	}
}
