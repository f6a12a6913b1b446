/*
 * Prints a sample-rate table for a set of devices to the console. A single static Tabulator is
 * built once with two column arrays: the first holds name and current rate, and the second holds
 * mode, new rate and available rates. Each rate column reads the device's
 * SampleRateHandler.LatestStatus and formats one field of it. ChangeMemory passes the devices and
 * the verbose flag to Tabulate and writes the resulting text.
 */
using System.Collections.Generic;

using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    static class ActivityList
    {
        static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
            new ColumnDefinition<RoutingDevice>[]
            {
                new ColumnDefinition<RoutingDevice>(
                        "name",
                        device => device.Names),
                ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>(
                        "current rate",
                        device => device.SampleRateHandler.LatestStatus,
                        status => status.CurrentRate,
                        null)
            },
            new ColumnDefinition<RoutingDevice>[]
            {
                ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>(
                        "mode",
                        device => device.SampleRateHandler.LatestStatus,
                        status => status.Mode,
                        null),
                ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>(
                        "new rate",
                        device => device.SampleRateHandler.LatestStatus,
                        status => DefaultIfZero(status.NewRate,string.Empty),
                        null),
                ColumnDefinition<RoutingDevice>.Build<DeviceSampleRateStatus>(
                        "available rates",
                        device => device.SampleRateHandler.LatestStatus,
                        status => status.AvailableRates.AsString(),
                        null)
            }
        );

        /// <summary>
        /// Turns a zero rate into the given default so the cell shows nothing rather than 0. For
        /// example, NewRate 0 yields string.Empty, and NewRate 48000 yields the boxed uint 48000.
        /// </summary>
        static object DefaultIfZero(uint value,object defaultValue)
        { 
            if(value == 0)
            {
                return defaultValue;
            }

            return value;
        }

        public static void ChangeMemory(IEnumerable<RoutingDevice> allDevices,bool verbose)
        {
            // The device sequence must be non-null before it is handed to the shared tabulator.
            PriroraAssert.Assert(allDevices != null,"allDevices != null");
            System.Console.WriteLine(ActivityList.tabulator.Tabulate(allDevices,verbose));
        }
    }
}
