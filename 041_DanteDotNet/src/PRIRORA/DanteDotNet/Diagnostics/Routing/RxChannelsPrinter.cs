/*
 * Prints the receive channels of one device, of several devices, or of any channel sequence as a
 * console table. The array overload prints each device in turn. Each device prints a header line
 * naming it and then its full RX channel list. That list goes through one shared Tabulator whose
 * columns are fixed once for the type.
 */
using System;
using System.Collections.Generic;
using SolteRen;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics.Routing
{
    public static class RxChannelsPrinter
    {
        #region Static Fields

        /// <summary>
        /// The columns come in two groups, and Tabulate receives the verbose flag along with the
        /// channels. Channel numbers are shown one-based, so Index 0 appears as 1.
        /// </summary>
        private static readonly Tabulator<RxChannel> TableCreator = new Tabulator<RxChannel>(
            new[]
            {
                new ColumnDefinition<RxChannel>(
                    "num",
                    d => d.Index + 1),
                new ColumnDefinition<RxChannel>(
                    "name",
                    d => d.DebugName),
                new ColumnDefinition<RxChannel>(
                    "subscription",
                    d => d.SubscriptionName)
            },
            new[]
            {
                new ColumnDefinition<RxChannel>(
                    "latency",
                    d => $"{d.SubscriptionLatency}ms"),
                new ColumnDefinition<RxChannel>(
                    "muted",
                    d => d.MuteStatus.ToCheckMarkString() ),
                new ColumnDefinition<RxChannel>(
                    "formats",
                    d => d.Formats),
                new ColumnDefinition<RxChannel>(
                    "sub status",
                    d =>
                    {
                        // A channel whose status is None yields null instead of the enum value.
                        // Any other status is returned unchanged.
                        RxStatus subStatus = d.SubscriptionStatus;
                        if (subStatus == RxStatus.None) return null;
                        return subStatus;
                    }),
                new ColumnDefinition<RxChannel>(
                    "raw name",
                    d => d.Name)
            } );

        #endregion

        #region Static Methods

        public static void Print(IEnumerable<RxChannel> rxChannels, bool verbose)
        {
            PriroraAssert.Assert(rxChannels != null);
            Console.WriteLine(TableCreator.Tabulate(rxChannels, verbose));
        }

        public static void Print(RoutingDevice device, bool verbose)
        {
            PriroraAssert.Assert(device != null);
            Console.WriteLine($@"Receive channels of ""{device.Names}"":");
            Print(device.DeviceRxChannels.AllChannels, verbose);
        }

        public static void Print(RoutingDevice[] allDevices, bool verbose)
        {
            PriroraAssert.Assert(allDevices != null);
            // An empty array prints nothing, not even a header.
            foreach (RoutingDevice device in allDevices)
            {
                Print(device, verbose);
            }
        }

        #endregion
    }
}
