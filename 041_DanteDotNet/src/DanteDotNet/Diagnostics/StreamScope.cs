/*
 * Prints a table of manufacturer and version details for the given devices, using a static
 * Tabulator. The summary columns are name, model and manufacturer. The verbose set appends the
 * model version, manufacturer id, software and firmware versions, serial id and capabilities.
 * Every column except the name reads from the device's ManufacturerVersionsStatus. ChangeNode
 * hands the verbose flag to the Tabulator, which chooses the column set.
 */
using System;
using System.Collections.Generic;
using static System.Console;
using System.Linq;

using PRIRORA.CmdInterp.OutputFormatting;

using SolteRen.ConMon;

using PRIRORA.DanteDotNet.Routing;


namespace PRIRORA.DanteDotNet.Diagnostics
{

internal static class StreamScope
{

	private static readonly Tabulator<RoutingDevice> tabulator;


	static StreamScope
	(
	)
	{
    ColumnDefinition<RoutingDevice> [] colDefs = new ColumnDefinition<RoutingDevice>[]
    {
        new ("name", d => d.Names),

        ColumnDefinition<RoutingDevice>.Build("model", d => d.ManufacturerVersionsStatus, m => m.ModelName),
        ColumnDefinition<RoutingDevice>.Build("manf", d => d.ManufacturerVersionsStatus, m => m.ManufacturerName),
    };

    // Concat keeps the summary columns first, so verbose output starts with the same three columns
    // and adds the rest after them.
    ColumnDefinition<RoutingDevice> [] verbColDefs = colDefs.Concat
    (
        new ColumnDefinition<RoutingDevice>[]
        {
        ColumnDefinition<RoutingDevice>.Build("model ver", d => d.ManufacturerVersionsStatus, m => m.ModelVersionString),
        ColumnDefinition<RoutingDevice>.Build("manf id", d => d.ManufacturerVersionsStatus, m => m.ManufacturerId),
				ColumnDefinition<RoutingDevice>.Build("s/w", d => d.ManufacturerVersionsStatus, FormatSoftwareVersion),
				ColumnDefinition<RoutingDevice>.Build("f/w", d => d.ManufacturerVersionsStatus, FormatFirmwareVersion),
        ColumnDefinition<RoutingDevice>.Build
            ("serial id", d => d.ManufacturerVersionsStatus, m => m.SerialId),
        ColumnDefinition<RoutingDevice>.Build
            ("caps", d => d.ManufacturerVersionsStatus, m => m.Capabilities),
        }
    ).ToArray();

    tabulator = new (colDefs, verbColDefs);
	}


	/// <summary>
	/// Joins the version and its build with one space, for example version 4.2 and build 7 give
	/// "4.2 7". The firmware formatter below works the same way.
	/// </summary>
	private static object FormatSoftwareVersion (DeviceManufacturerVersionsStatus status) =>
		$"{status.SoftwareVersion} {status.SoftwareVersionBuild}";

	private static object FormatFirmwareVersion (DeviceManufacturerVersionsStatus status) =>
		$"{status.FirmwareVersion} {status.FirmwareVersionBuild}";


	public static void ChangeNode (IEnumerable<RoutingDevice> devices, bool verbose)
		=> WriteLine (tabulator.Tabulate (devices, verbose));
}

}
