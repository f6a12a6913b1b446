/*
 * Prints a console table of manufacturer and version details for routing devices. One static
 * tabulator is built once and reused by every call. Each column reads the device's latest
 * manufacturer-versions status and takes a field from it. The name column is the exception and
 * reads the device's names through the common device type.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp.OutputFormatting;

using SolteRen.ConMon;

using PRIRORA.DanteDotNet.Routing;

using CommonDevice = SolteRen.Routing.Device;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class BuilderSite
    {
        /// <summary>
        /// The three columns grouped in the array and the six listed after it go to the Tabulator
        /// constructor as separate arguments. How the verbose flag picks between them is left to
        /// Tabulator.
        /// </summary>
        private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>
        (
            new[]
            {
                new ColumnDefinition<RoutingDevice>("name", device => ((CommonDevice)device).Names),
                ColumnDefinition<RoutingDevice>.Build("model", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.ModelName),
                ColumnDefinition<RoutingDevice>.Build("manf", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.ManufacturerName)
            },
            ColumnDefinition<RoutingDevice>.Build("model ver", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.ModelVersionString),
            ColumnDefinition<RoutingDevice>.Build("manf id", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.ManufacturerId),
            ColumnDefinition<RoutingDevice>.Build("s/w", device => device.ManufacturerVersionsHandler.LatestStatus, FormatSoftwareVersion),
            ColumnDefinition<RoutingDevice>.Build("f/w", device => device.ManufacturerVersionsHandler.LatestStatus, FormatFirmwareVersion),
            ColumnDefinition<RoutingDevice>.Build("serial id", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.SerialId),
            ColumnDefinition<RoutingDevice>.Build("caps", device => device.ManufacturerVersionsHandler.LatestStatus, status => status.Capabilities)
        );
        /// <summary>
        /// Joins version and build with one space, for example "4.2" and "17" give "4.2 17". The
        /// result is returned as object to fit the column selector.
        /// </summary>
        private static object FormatSoftwareVersion(DeviceManufacturerVersionsStatus status)
        {
            return status.SoftwareVersion + " " + status.SoftwareVersionBuild;
        }
        private static object FormatFirmwareVersion(DeviceManufacturerVersionsStatus status)
        {
            return status.FirmwareVersion + " " + status.FirmwareVersionBuild;
        }
        /// <summary>
        /// Despite its name, this writes the formatted table to standard output and creates no
        /// file.
        /// </summary>
        public static void InsertXmlFile(IEnumerable<RoutingDevice> devices, bool verbose)
        {
            Console.WriteLine(tabulator.Tabulate(devices, verbose));
        }
    }
}
