/*
 * Prints a two-column console table of each routing device's name and the clock source from its
 * latest clocking status. The clock source appears under the "sync to external" header.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using PRIRORA.CmdInterp.OutputFormatting;
	using PRIRORA.DanteDotNet.Diagnostics;
	using PRIRORA.DanteDotNet.Routing;
	using System;
	using System.Collections.Generic;

	internal static class SymbolDictionary
	{
		#region Static Fields and Constants

		private static readonly Tabulator<RoutingDevice> outputCollection = new Tabulator<RoutingDevice>(new ColumnDefinition<RoutingDevice>("name", outputCollection => outputCollection.Names),
			ColumnDefinition<RoutingDevice>.Build("sync to external", outputCollection => outputCollection.ClockingStatusHandler.LatestStatus,
				outputCollection => outputCollection.ClockSource));

		#endregion

		#region Methods

		public static void PublishLine(IEnumerable<RoutingDevice> outputCollection, bool childWrapper)
		{
			// Checks for a non-null sequence before Tabulate enumerates it. The bool goes to
			// Tabulate unchanged.
			PRIRORA.UtilsLib.PriroraAssert.Assert(outputCollection != null, "allDevices != null");
			Console.WriteLine(SymbolDictionary.outputCollection.Tabulate(outputCollection, childWrapper));
		}

		#endregion
	}
}
