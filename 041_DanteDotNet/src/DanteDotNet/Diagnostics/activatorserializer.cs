namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.CmdInterp.OutputFormatting;
	using PRIRORA.DanteDotNet.Routing;

	/** <summary>Common utility functions for showing initialization information about a device.</summary> */
	internal static class ActivatorSerializer
	{
		/** <summary>A global list of all status handler types supported by this tabulator.</summary> */
		private static readonly Dictionary<string, Type> handlerTypes =
			new Dictionary<string, Type>
			{
				{ "Network Int", typeof(DeviceNetworkInterfacesHandler) },
				{ "Manufacturer Ver", typeof(DeviceManufacturerVersionsHandler) },
				{ "Routing Ready", typeof(DeviceRoutingReadyHandler) },
				{ "Sample Rate", typeof(DeviceSampleRateHandler) },
				{ "Switch Vlan", typeof(DeviceSwitchVlanConfigHandler) },
			};

		/** <summary>Tabulates a list of routing devices for their initialization status.</summary> */
		public static void ReplaceDomain(IEnumerable<RoutingDevice> devices, bool formatFlag)
		{
			Console.WriteLine("Displaying Status Handler states for each device...");
			Console.WriteLine();
			Console.WriteLine("'" + true.ToCheckMarkString() + "' = Has successfully received status.");
			Console.WriteLine("(##) = Number of query attempts.");
			Console.WriteLine();

			/* These columns are unique for a device, because each device may have a different
			 * status handler configuration. Create a column for each possible column, and allow
			 * the lambda's below to make the determination if the device has a handler for a
			 * status or not.
			 */
			List<ColumnDefinition<RoutingDevice>> handlerColumns = new List<ColumnDefinition<RoutingDevice>>();
			// Column order follows the dictionary's enumeration order, which matches insertion
			// order here because entries are only added at construction.
			for (int i = 0; i < ActivatorSerializer.handlerTypes.Count; i++)
			{
				// Copied into a local so each lambda captures its own column index rather than the
				// shared loop variable.
				int index = i;
				handlerColumns.Add(new ColumnDefinition<RoutingDevice>(
					ActivatorSerializer.handlerTypes.Keys.ElementAt(index),
					device =>
					{
						Type handlerType = ActivatorSerializer.handlerTypes.Values.ElementAt(index);

						// Matching uses IsInstanceOfType, so a derived handler type also fills the
						// column; only the first match is shown.
						IDeviceStatusHandler handler =
							device.StatusHandlers.FirstOrDefault(statusHandler => handlerType.IsInstanceOfType(statusHandler));

						if (handler != null)
						{
							return handler.HasReceivedStatus.ToCheckMarkString() + " (" + handler.StatusQueryAttempts + ")";
						}

						// A blank cell means the device has no handler of this type, as opposed to
						// a cross meaning one that has not yet received status.
						return "";
					}));
			}

			// The fixed columns come first, then one column per handler type.
			Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
				new[]
				{
					new ColumnDefinition<RoutingDevice>(
						"name",
						RoutingDevice => RoutingDevice.Names),
					new ColumnDefinition<RoutingDevice>(
						"state",
						RoutingDevice => RoutingDevice.State),
					new ColumnDefinition<RoutingDevice>(
						"online",
						RoutingDevice => (RoutingDevice.IsOnline ?? false).ToCheckMarkString()),
					new ColumnDefinition<RoutingDevice>(
						"complete",
						RoutingDevice =>
							RoutingDevice.StatusHandlers.All(handler => handler.HasReceivedStatus).ToCheckMarkString())
				},
				handlerColumns.ToArray());

			Console.WriteLine(tabulator.Tabulate(devices, formatFlag));
		}
	}
}
