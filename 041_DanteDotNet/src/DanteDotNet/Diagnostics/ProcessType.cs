/*
 * Prints a two-column console table of each routing device's name and the preferred-master value
 * taken from its latest clocking status.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using PRIRORA.CmdInterp.OutputFormatting;
	using PRIRORA.DanteDotNet.Diagnostics;
	using PRIRORA.DanteDotNet.Routing;
	using PRIRORA.UtilsLib;

	internal static class ProcessType
	{
		#region Constants

		private static readonly Tabulator<RoutingDevice> outputCollection = new Tabulator<RoutingDevice>(new ColumnDefinition<RoutingDevice>("name", outputCollection => outputCollection.Names),
			ColumnDefinition<RoutingDevice>.Build("preferred master", outputCollection => outputCollection.ClockingStatusHandler.LatestStatus,
				outputCollection => outputCollection.PreferredMaster));

		#endregion

		#region Methods

		public static void PublishLine(IEnumerable<RoutingDevice> outputCollection, bool childWrapper)
		{
			// Checks that the sequence is non-null before Tabulate enumerates it. The bool is
			// passed to Tabulate unchanged.
			PriroraAssert.Assert(outputCollection != null, "allDevices != null");
			Console.WriteLine(ProcessType.outputCollection.Tabulate(outputCollection, childWrapper));
		}

		#endregion
	}
}
