/*
 * Prints transmit channels as console tables through one shared tabulator. The overloads chain
 * from an array of devices, to one device with a header line, to a channel sequence. The verbose
 * flag is passed unchanged down to the tabulator.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet.Diagnostics.Routing
{
    public static class TxChannelsPrinter
    {
        /// <summary>
        /// Built once and shared by all calls. The first column set and the second column set are
        /// given separately, and the verbose flag is supplied alongside them at tabulation time.
        /// </summary>
        private static readonly Tabulator<TxChannel> tabulator = new Tabulator<TxChannel>(
            new[]
            {
                new ColumnDefinition<TxChannel>("num", channel => channel.Index + 1),
                new ColumnDefinition<TxChannel>("debug name", channel => channel.DebugName),
                new ColumnDefinition<TxChannel>("name", channel => channel.Name)
            },
            new[]
            {
                new ColumnDefinition<TxChannel>("disabled", channel => (!channel.IsEnabled).ToCheckMarkString()),
                new ColumnDefinition<TxChannel>("muted", channel => channel.MuteStatus.ToCheckMarkString()),
                new ColumnDefinition<TxChannel>("formats", channel => channel.Formats),
                new ColumnDefinition<TxChannel>("default name", channel => channel.DefaultName)
            });

        public static void Print(IEnumerable<TxChannel> txChannels, bool verbose)
        {
            PriroraAssert.Assert((txChannels != null));
            Console.WriteLine(tabulator.Tabulate(txChannels, verbose));
        }

        public static void Print(RoutingDevice device, bool verbose)
        {
            PriroraAssert.Assert((device != null));
            Console.WriteLine("Transmit channels of \"{0}\":", device.Names);
            Print(device.DeviceTxChannels.AllChannels, verbose);
        }

        /// <summary>
        /// Prints devices in array order, each with its own header and table.
        /// </summary>
        public static void Print(RoutingDevice[] allDevices, bool verbose)
        {
            PriroraAssert.Assert(allDevices != null);
            foreach (RoutingDevice device in allDevices)
            {
                Print(device, verbose);
            }
        }
    }
}
