/*
 * Prints a sample-rate table for a set of routing devices to the console. A static Tabulator is
 * built once with two column groups, and every column reads the device's latest sample-rate
 * status. The first group holds the name and current rate; the second holds mode, new rate and
 * available rates. AttachConnection passes the devices and the verbose flag to the tabulator and
 * writes the resulting text.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class ControlStack
	{
		private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(

			new ColumnDefinition<RoutingDevice>[]
			{
				new ColumnDefinition<RoutingDevice>(
					"name", d => d.Names),
				ColumnDefinition<RoutingDevice>.Build(
					"current rate",
					d => d.SampleRateHandler.LatestStatus,
					c => c.CurrentRate)
			}, new ColumnDefinition<RoutingDevice>[]
			{
				ColumnDefinition<RoutingDevice>.Build(
					"mode",
					d => d.SampleRateHandler.LatestStatus,
					c => c.Mode),
				ColumnDefinition<RoutingDevice>.Build(
					"new rate",
					d => d.SampleRateHandler.LatestStatus,
					status => NewRate(status)),
				ColumnDefinition<RoutingDevice>.Build(
					"available rates",
					d => d.SampleRateHandler.LatestStatus,
					c => c.AvailableRates.AsString())
			}
		);

		/// <summary>
		/// Turns a zero new rate into an empty cell, so 0 shows as blank and 48000 shows as 48000;
		/// the object cast lets the string and the number share one conditional.
		/// </summary>
		private static object NewRate(
			SolteRen.ConMon.DeviceSampleRateStatus status)
		{
			var rate = status.NewRate;
			return rate == 0 ? (object) string.Empty : rate;
		}

		// Public static methods.

		public static void AttachConnection(
			IEnumerable<RoutingDevice> devices, bool verbose)
		{
			System.Console.WriteLine(ControlStack.tabulator.Tabulate(devices, verbose));
		}
	}
}
