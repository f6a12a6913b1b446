/*
 * Prints a console table of each device's latest sample-rate status. The Tabulator is built once
 * in a static field and reused on every ReplaceControl call. Each Build column reads LatestStatus
 * from the device's sample-rate handler and projects one field from it.
 */
using System;
using System.Collections.Generic;
using SolteRen.ConMon;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class PackageProvider
	{
		/// <summary>
		/// Name and current rate go in the first column array. Mode, new rate and available rates
		/// go in the second. The table itself holds no device data, so sharing it across calls
		/// keeps no per-call state.
		/// </summary>
		private static readonly Tabulator<RoutingDevice> SampleRateTable = new Tabulator<RoutingDevice>(new ColumnDefinition<RoutingDevice>[] { new ColumnDefinition<RoutingDevice>("name", new ColumnDefinition<RoutingDevice>.SelectValue(device => device.Names)), ColumnDefinition<RoutingDevice>.Build("current rate", (RoutingDevice device) => device.SampleRateHandler.LatestStatus, status => status.CurrentRate, null) }, new ColumnDefinition<RoutingDevice>[] { ColumnDefinition<RoutingDevice>.Build("mode", (RoutingDevice device) => device.SampleRateHandler.LatestStatus, status => status.Mode, null), ColumnDefinition<RoutingDevice>.Build("new rate", (RoutingDevice device) => device.SampleRateHandler.LatestStatus, PackageProvider.FormatNewRate, null), ColumnDefinition<RoutingDevice>.Build("available rates", (RoutingDevice device) => device.SampleRateHandler.LatestStatus, status => status.AvailableRates.AsString(false, false, ","), null) });

		private static object FormatNewRate(DeviceSampleRateStatus status)
		{
			uint newRate = status.NewRate;
			// A NewRate of 0 becomes an empty cell. Any other value, such as 48000, is returned as
			// the boxed number.
			if (newRate == 0)
			{
				return string.Empty;
			}
			return newRate;
		}

		public static void ReplaceControl(IEnumerable<RoutingDevice> devices, bool tabulateFlag)
		{
			Console.WriteLine(PackageProvider.SampleRateTable.Tabulate(devices, tabulateFlag));
		}
	}
}
