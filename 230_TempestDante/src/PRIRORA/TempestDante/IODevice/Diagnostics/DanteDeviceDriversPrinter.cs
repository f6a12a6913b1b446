/*
 * Prints Dante device drivers to the console as a table. One static Tabulator, built once, defines
 * two column sets. The first set has four columns: index on host, name, classification and network
 * status. The second set has five: browsed name, id, an SSLCM check mark, an audio-ready mark and
 * the names of the IO collections. Print passes the verbose flag to Tabulate and writes the
 * returned text with Console.WriteLine.
 */
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice.Diagnostics
{
    /// <summary>
    /// Static class responsible to print a list of Devices
    /// </summary>
    public static class DanteDeviceDriversPrinter
    {
        /// <summary>
        /// Which column sets are shown for a given verbose value is decided inside Tabulate. The
        /// SSLCM cell is the check-mark form of DeviceImplementsConMonProtocol when the host is a
        /// RenraTroDeviceHost, and the false check mark for any other host type. The io cell joins
        /// collection names with commas.
        /// </summary>
        private static readonly Tabulator<DanteDeviceDriver> devicesTabulator = new Tabulator<DanteDeviceDriver>(new[] {
            new ColumnDefinition<DanteDeviceDriver>("idx",
                device => device.IndexOnHost),
            new ColumnDefinition<DanteDeviceDriver>("name", device => device.Name),
            new ColumnDefinition<DanteDeviceDriver>("classification", device => device.Classification),
            new ColumnDefinition<DanteDeviceDriver>("status", device => device.NodeNetworkStatus)
        }, new[] {
            new ColumnDefinition<DanteDeviceDriver>("browsed name", device => device.BrowsedName),
            new ColumnDefinition<DanteDeviceDriver>("id", device => device.DeviceId),
            ColumnDefinition<DanteDeviceDriver>.Build<ConMonDeviceHost>("SSLCM", device => device.ConMonDeviceHost, host => ((host as RenraTroDeviceHost)?.DeviceImplementsConMonProtocol ?? false).ToCheckMarkString(), null),
            ColumnDefinition<DanteDeviceDriver>.Build<DanteRoutingDeviceHost>(
                "audio ready", device => device.DanteRoutingDeviceHost, routingHost => {
                    // There are three outcomes. A routing host with no routing device shows the
                    // false mark. One whose device is ready for audio routing shows the true mark.
                    // One whose device is not ready shows "!".
                    if (routingHost.RoutingDevice is null) return false.ToCheckMarkString();
                    return routingHost.IsReadyForAudioRouting ? true.ToCheckMarkString() : "!";
                }, null),
            new ColumnDefinition<DanteDeviceDriver>("io",
                device => device.DeviceIOCollections.Select(collection => collection.Name).AsString(false, false, ","))
        });

        /// <summary>
        /// Prints a list of devices
        /// </summary>
        /// <param name="devices">List of the device to print.</param>
        public static void Print(IEnumerable<DanteDeviceDriver> devices, bool verbose) { Console.WriteLine(devicesTabulator.Tabulate(devices, verbose)); }
    }
}
