/*
 * Prints a sample-rate table for the given devices, built with a shared Tabulator. The static
 * constructor defines a summary column set (name, current rate) and a verbose set that adds mode,
 * new rate and available rates after those columns. SearchStream passes the verbose flag so the
 * Tabulator chooses between the two sets.
 */
using System;
using System.Collections.Generic;
using static System.Console;
using System.Linq;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;

using SolteRen.ConMon;

using PRIRORA.DanteDotNet.Routing;


namespace PRIRORA.DanteDotNet.Diagnostics
{

internal static class QueueResolver
{

	private static readonly Tabulator<RoutingDevice> tabulator;


	static QueueResolver()
	{
    ColumnDefinition<RoutingDevice> [] colDefs = new ColumnDefinition<RoutingDevice>[]
    {
        new ("name", d => d.Names),

        ColumnDefinition<RoutingDevice>.Build
				 ("current rate", d => d.SampleRateHandler.LatestStatus, n => n.CurrentRate),
    };

    ColumnDefinition<RoutingDevice> [] verbColDefs = colDefs.Concat
    (
        new ColumnDefinition<RoutingDevice>[]
        {
				 ColumnDefinition<RoutingDevice>.Build("mode", d => d.SampleRateHandler.LatestStatus, n => n.Mode),
				 ColumnDefinition<RoutingDevice>.Build("new rate", d => d.SampleRateHandler.LatestStatus, FormatNewRate),
				 ColumnDefinition<RoutingDevice>.Build("available rates", d => d.SampleRateHandler.LatestStatus, n => n.AvailableRates.AsString (false,false,",")),
        }
    ).ToArray();

    tabulator = new (colDefs, verbColDefs);
	}


	/// <summary>
	/// A NewRate of zero is shown as a blank cell rather than "0". Any other value is returned
	/// boxed, to be formatted by the Tabulator.
	/// </summary>
	private static object FormatNewRate (DeviceSampleRateStatus status)
	{
    uint newRate = status.NewRate;

    return newRate == 0  ?  string.Empty  :  (object) newRate;
	}


	public static void SearchStream (IEnumerable<RoutingDevice> devices, bool verbose)
		=> WriteLine (tabulator.Tabulate (devices, verbose));
}

}
