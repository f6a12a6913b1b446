/*
 * Writes a legend and then one console table of devices: four fixed columns, then one column per
 * entry of handlerDictionary showing whether that device's matching status handler has received
 * status and how many queries it made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using SolteRen.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class BookmarkDictionary
	{
		/// <summary>
		/// Headings and handler types are paired by position, because the Keys and Values of a
		/// Dictionary enumerate in the same order.
		/// </summary>
		static readonly Dictionary<string, Type> handlerDictionary = new Dictionary<string, Type> { 
			{ "Network Int", typeof(DeviceNetworkInterfacesHandler) },
			{ "Manufacturer Ver", typeof(DeviceManufacturerVersionsHandler) },
			{ "Routing Ready", typeof(DeviceRoutingReadyHandler) },
			{ "Sample Rate", typeof(DeviceSampleRateHandler) },
			{ "Switch Vlan", typeof(DeviceSwitchVlanConfigHandler) },
		};

		public static void Status( IEnumerable<RoutingDevice> devices, bool bigState )
		{
			Console.WriteLine( "Displaying Status Handler states for each device...");
			Console.WriteLine();
			Console.WriteLine( "'" + true.ToCheckMarkString() + "' = Has successfully received status." );
			Console.WriteLine( "(##) = Number of query attempts." );
			Console.WriteLine();

			List<ColumnDefinition<RoutingDevice>> statHandlerCols = new List<ColumnDefinition<RoutingDevice>>();
			for( int s = 0; s < handlerDictionary.Count; s++ )
			{
				// Copies the loop counter because the lambda runs later, during tabulation;
				// capturing s directly would leave every column reading its final value, which is
				// past the end of both collections.
				int statIndex = s;
				statHandlerCols.Add( new ColumnDefinition<RoutingDevice>( handlerDictionary.Keys.ElementAt( statIndex ), ( device ) => {
					Type statHandler = handlerDictionary.Values.ElementAt( statIndex );
					// IsInstanceOfType also matches subclasses, so the first handler of the type
					// or a derived type is used; a device with no such handler gets an empty cell.
					IDeviceStatusHandler handler = device.StatusHandlers.FirstOrDefault( handlerObj => statHandler.IsInstanceOfType( handlerObj ) );
					return handler != null ? handler.HasReceivedStatus.ToCheckMarkString() + " (" + handler.StatusQueryAttempts + ")" : "";
				} ) );
			}

			Console.WriteLine( new Tabulator<RoutingDevice>( new ColumnDefinition<RoutingDevice>[] {
					new ColumnDefinition<RoutingDevice>( "name", ( device ) => device.Names ),
					new ColumnDefinition<RoutingDevice>( "state", ( device ) => device.State ),
					new ColumnDefinition<RoutingDevice>( "online", ( device ) => ( device.IsOnline == true ).ToCheckMarkString() ),
					new ColumnDefinition<RoutingDevice>( "complete", ( device ) => device.StatusHandlers.All( statHandler => statHandler.HasReceivedStatus ).ToCheckMarkString() )
					}, statHandlerCols.ToArray() ).Tabulate( devices, bigState ) );
		}
	}
}
