/*
 * Prints a console table of each device's sample-rate status: name and current rate, plus mode,
 * pending new rate and available rates. Every column except the name reads the handler's
 * LatestStatus and formats one field of it. A pending rate of zero is shown as blank.
 */
using System;
using System.Collections.Generic;
using SolteRen.ConMon;
using SolteRen.Routing;
using SolteRen;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using Utils.Miscellaneous;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal static class ContextDesigner
	{
		private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
			new ColumnDefinition<RoutingDevice>[] {
			new ColumnDefinition<RoutingDevice>("name", device => device.Names),
			ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>("current rate", device => device.SampleRateHandler.LatestStatus,status => status.CurrentRate)
			},
			new ColumnDefinition<RoutingDevice>[] {
			ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>("mode", device => device.SampleRateHandler.LatestStatus, status => status.Mode)
			, ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>("new rate", device => device.SampleRateHandler.LatestStatus, FormatNewRate),
			ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>("available rates", device => device.SampleRateHandler.LatestStatus, status => status.AvailableRates.AsString(false, false, ","))
			});

		/// <summary>
		/// A zero NewRate means no change is pending and prints as empty. A value such as 96000 is
		/// boxed and printed as it is.
		/// </summary>
		private static object FormatNewRate(DeviceSampleRateStatus status) { var newRate = status.NewRate; return newRate == 0 ? String.Empty : (object)newRate; }
		
		// Public methods

		public static void DeleteStore(IEnumerable<RoutingDevice> devices, bool verbose)
		{
			Console.WriteLine(tabulator.Tabulate(devices, verbose));
		}
	}
}
