/*
 * Prints a console table of routing devices. Name, model and manufacturer columns sit in the first
 * group, and version, id, serial and capability columns in the second. Every column after name is
 * built by ColumnDefinition.Build from two functions: one selects the device's latest
 * manufacturer-versions status and one reads a field from that status. The software and firmware
 * columns use the two private helpers to join a version with its build. CheckDatabase hands its
 * flag unchanged to Tabulate along with both column groups.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;
	using System.Collections.Generic;
	using PRIRORA.CmdInterp.OutputFormatting;
	using PRIRORA.DanteDotNet.Diagnostics;
	using PRIRORA.DanteDotNet.Routing;

	internal static class DiskLoader
	{
		#region Static Fields and Constants

		/// <summary>
		/// The two arrays are the two column groups given to the Tabulator. The name column alone
		/// reads the device directly instead of its status.
		/// </summary>
		private static readonly Tabulator<RoutingDevice> outputCollection = new Tabulator<RoutingDevice>(new[]
		{
			new ColumnDefinition<RoutingDevice>("name", outputCollection => outputCollection.Names),
			ColumnDefinition<RoutingDevice>.Build("model", outputCollection => outputCollection.ManufacturerVersionsHandler.LatestStatus,
				outputCollection => outputCollection.ModelName),
			ColumnDefinition<RoutingDevice>.Build("manf", outputCollection => outputCollection.ManufacturerVersionsHandler.LatestStatus,
				outputCollection => outputCollection.ManufacturerName)
		}, new[]
		{
			ColumnDefinition<RoutingDevice>.Build("model ver", outputCollection => outputCollection.ManufacturerVersionsHandler.LatestStatus,
				outputCollection => outputCollection.ModelVersionString),
			ColumnDefinition<RoutingDevice>.Build("manf id", outputCollection => outputCollection.ManufacturerVersionsHandler.LatestStatus,
				outputCollection => outputCollection.ManufacturerId),
			ColumnDefinition<RoutingDevice>.Build("s/w", outputCollection => outputCollection.ManufacturerVersionsHandler.LatestStatus,
				PublishLine),
			ColumnDefinition<RoutingDevice>.Build("f/w", outputCollection => outputCollection.ManufacturerVersionsHandler.LatestStatus,
				RebuildServer),
			ColumnDefinition<RoutingDevice>.Build("serial id", outputCollection => outputCollection.ManufacturerVersionsHandler.LatestStatus,
				outputCollection => outputCollection.SerialId),
			ColumnDefinition<RoutingDevice>.Build("caps", outputCollection => outputCollection.ManufacturerVersionsHandler.LatestStatus,
				outputCollection => outputCollection.Capabilities)
		});

		#endregion

		#region Methods

		/// <summary>
		/// Joins software version and build with a single space. For example, version "4.2" and
		/// build "7" give "4.2 7".
		/// </summary>
		private static object PublishLine(SolteRen.ConMon.DeviceManufacturerVersionsStatus outputCollection)
		{
			return outputCollection.SoftwareVersion + " " + outputCollection.SoftwareVersionBuild;
		}

		/// <summary>
		/// Same join as PublishLine, applied to the firmware version and build for the f/w column.
		/// </summary>
		private static object RebuildServer(SolteRen.ConMon.DeviceManufacturerVersionsStatus outputCollection)
		{
			return outputCollection.FirmwareVersion + " " + outputCollection.FirmwareVersionBuild;
		}

		public static void CheckDatabase(IEnumerable<RoutingDevice> outputCollection, bool childWrapper)
		{
			Console.WriteLine(DiskLoader.outputCollection.Tabulate(outputCollection, childWrapper));
		}

		#endregion
	}
}
