using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics.Routing
{
	/// <summary>
	///  Provides methods for pretty printing DeviceConnection objects.
	/// </summary>
	public static class DeviceConnectionsPrinter
	{
	    #region Output Formatters

        /// <summary>
        /// The first array holds the summary columns and the second the extra columns; the Tabulate
        /// verbose flag picks between them. Most columns read the remote interface status first and
        /// then one field of it, so every field comes from the same status object.
        /// </summary>
        private static readonly Tabulator<DeviceConnection> tabulator = new Tabulator<DeviceConnection>(
            new[]
            {
                ColumnDefinition<DeviceConnection>.Build("address", u => u.RemoteInterfaceStatus, s => s.IpAddress),
                ColumnDefinition<DeviceConnection>.Build("up", u => u.RemoteInterfaceStatus, s => s.IsUp.ToCheckMarkString()),
                ColumnDefinition<DeviceConnection>.Build("static", u => u.RemoteInterfaceStatus, s => s.IsStatic.ToCheckMarkString()),
            },
            new []
            {
                ColumnDefinition<DeviceConnection>.Build("netmask", u => u.RemoteInterfaceStatus, s => s.NetMask),
                ColumnDefinition<DeviceConnection>.Build("gateway", u => u.RemoteInterfaceStatus, s => s.Gateway),
                ColumnDefinition<DeviceConnection>.Build("speed (Mbps)", u => u.RemoteInterfaceStatus, s => s.LinkSpeedMbps),
                new ColumnDefinition<DeviceConnection>("local adapter", l => l.InterfaceName),
            });
        
	    #endregion

	    /// <summary>
		/// Print information about all of the specified DeviceConnection objects.
		/// 
		/// If 'verbose' is false only abbreviated information
		/// is printed for each connection formatted as a table.  If 'verbose' is true
		/// then the full information about each connection is printed in a detailed
		/// formatted list.
		/// </summary>
		public static void Print(IEnumerable<DeviceConnection> deviceConnections, bool verbose)
		{
            // The table is built as one string and written in a single call, so a connection
            // list's rows are never split by other output.
            Console.WriteLine(tabulator.Tabulate(deviceConnections, verbose));
		}

		/// <summary>
		/// Print information about all of the network connections of the
		/// specified device.
		/// 
		/// If 'verbose' is false only abbreviated information
		/// is printed for each connection formatted as a table.  If 'verbose' is true
		/// then the full information about each connection is printed in a detailed
		/// formatted list.
		/// </summary>
		public static void Print(RoutingDevice device, bool verbose)
		{
			// The device's Names value is formatted into the heading, so the heading shows
			// whatever its ToString returns.
			Console.WriteLine("Connections of \"{0}\":", device.Names);
            // Connections is keyed, so only the values are passed on; the rows follow that
            // collection's enumeration order.
            Print(device.NetworkInterfacesHandler.Connections.Select(connection => connection.Value), verbose);
		}

		/// <summary>
		/// Print information about the connections of all of the devices contained
		/// in the specified array.
		/// 
		/// If 'verbose' is false only abbreviated information
		/// is printed for each connection formatted as a table.  If 'verbose' is true
		/// then the full information about each connection is printed in a detailed
		/// formatted list.
		/// </summary>
		public static void Print(RoutingDevice[] devices, bool verbose)
		{
			// Each device gets its own heading and table, in the order of the array; an empty
			// array prints nothing.
			foreach (var device in devices)
			{
				Print(device, verbose);
			}
		}
	}
}
