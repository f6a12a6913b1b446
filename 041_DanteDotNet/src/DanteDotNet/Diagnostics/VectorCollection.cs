/*
 * Prints one table of status-handler progress for the given devices. The fixed columns show name,
 * state, online, and whether every handler has received status, and they are followed by one
 * column per entry of statusHandlerTypes. Each extra column is backed by a StatusHandlerColumn
 * holding a position in that dictionary. It uses that position to pick the handler type, then uses
 * HandlerTypeMatcher to find the device's first handler of that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class  VectorCollection 
	{
		static readonly Dictionary<string, Type> statusHandlerTypes = new Dictionary<string, Type>
		{
			{ "Network Int", typeof(DeviceNetworkInterfacesHandler)},
			{ "Manufacturer Ver", typeof(DeviceManufacturerVersionsHandler)},
			{ "Routing Ready", typeof(DeviceRoutingReadyHandler)},
			{ "Sample Rate", typeof(DeviceSampleRateHandler)},
			{ "Switch Vlan", typeof(DeviceSwitchVlanConfigHandler)}
		};

		public static void  PublishAssistant(IEnumerable<RoutingDevice> devices, bool tabulatorOption)
		{
			Console.WriteLine("Displaying Status Handler states for each device...");
			Console.WriteLine();
			Console.WriteLine("'" + true.ToCheckMarkString() + "' = Has successfully received status." );
			Console.WriteLine("(##) = Number of query attempts.");
			Console.WriteLine();

			var handlerColumns = new List<ColumnDefinition<RoutingDevice>>();
			for(var index = 0; index < statusHandlerTypes.Count; index++ )
			{
				// A separate object per column fixes its index. The header from Keys.ElementAt and
				// the type from Values.ElementAt are taken at that same position.
				var column = new StatusHandlerColumn {index = index};
				handlerColumns.Add(new ColumnDefinition<RoutingDevice>(statusHandlerTypes.Keys.ElementAt(index), column.GetValue));
			}

			// A null IsOnline shows as not online. The complete column is true for a device with
			// no status handlers, because All over an empty sequence is true.
			Console.WriteLine
			(
				new Tabulator<RoutingDevice>
				(
					new[]
					{
						new ColumnDefinition<RoutingDevice>("name", device => device.Names),
						new ColumnDefinition<RoutingDevice>("state", device => ((Device)device).State),
						new ColumnDefinition<RoutingDevice>("online", device => device.IsOnline.GetValueOrDefault(false).ToCheckMarkString()),
						new ColumnDefinition<RoutingDevice>("complete", device => device.StatusHandlers.All(d => d.HasReceivedStatus).ToCheckMarkString())
					},
					handlerColumns.ToArray()
				).Tabulate(devices,tabulatorOption)
			);
		}

		sealed class StatusHandlerColumn 
		{
			public int index;

			internal object GetValue(RoutingDevice device)
			{
				var matcher = new HandlerTypeMatcher();
				matcher.handlerType = VectorCollection.statusHandlerTypes.Values.ElementAt(this.index);

				var handler = device.StatusHandlers.FirstOrDefault(matcher.Matches);
				// A device with no handler of the column's type gets an empty cell. Otherwise the
				// cell is the check-mark string for HasReceivedStatus followed by the attempt
				// count in parentheses, such as "(3)" after three queries.
				return handler == null ? "" : handler.HasReceivedStatus.ToCheckMarkString() + " " + "(" + handler.StatusQueryAttempts + ")";
			}
		}
		sealed class HandlerTypeMatcher 
		{
			public Type handlerType;

			/// <summary>
			/// IsInstanceOfType also accepts handlers of types derived from handlerType.
			/// </summary>
			internal bool Matches(IDeviceStatusHandler handler)
			{
				return this.handlerType.IsInstanceOfType(handler);
			}
		}
		
	}
}
