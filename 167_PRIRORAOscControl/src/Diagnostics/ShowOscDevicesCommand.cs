/*
 * Defines a console command, ShowDevices, that prints a table of the registered OSC devices. Its
 * callback passes the pairs from OscDevices.Instance.AllDevices to a static tabulator, which is
 * built once and reused on each call.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using System;

namespace PRIRORA.OscControl.Diagnostics
{
	internal static class ShowOscDevicesCommand
	{
		/// <summary>
		/// Each column reads from a key/value pair, so Index shows the pair's integer key, and the
		/// other columns show properties of the device.
		/// </summary>
		private static readonly Tabulator<System.Collections.Generic.KeyValuePair<int, OscDevice>> s_tabulator = new Tabulator<System.Collections.Generic.KeyValuePair<int, OscDevice>>(new ColumnDefinition<System.Collections.Generic.KeyValuePair<int, OscDevice>>("Index",
				device => device.Key),
			new ColumnDefinition<System.Collections.Generic.KeyValuePair<int, OscDevice>>("IP Address",
				device => device.Value.IpAddress),
			new ColumnDefinition<System.Collections.Generic.KeyValuePair<int, OscDevice>>("Host RX Port",
				device => device.Value.HostRxPort),
			new ColumnDefinition<System.Collections.Generic.KeyValuePair<int, OscDevice>>("Local Incoming Port",
				device => device.Value.LocalIncomingPort));

		public static Cmd Cmd { get; } = new Cmd("ShowDevices", "Prints all registered OSC devices.",
			Callback);

		/// <summary>
		/// The user arguments are ignored.
		/// </summary>
		private static void Callback(UserArgumentValues args)
		{
			Console.WriteLine(s_tabulator.Tabulate(OscDevices.Instance.AllDevices, false));
		}
	}
}
