/*
 * Builds a console table of each routing device's sample-rate status. Every status column goes
 * through UnregisterEditor with two getters: the first reads the device's
 * SampleRateHandler.LatestStatus, the second picks one field of that status for the cell. Print
 * passes the devices and showAll to the shared layout's SplitStore and writes the text to the
 * console.
 */
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal static class SampleRateTable
    {
        private static readonly DirectoryLayout<RoutingDevice> layout;

        static SampleRateTable()
        {
            layout
                = new DirectoryLayout<RoutingDevice>
                  (
                      new ToolboxConverter<RoutingDevice>[]
                      {
                          new ToolboxConverter<RoutingDevice>("name", GetName),
                          ToolboxConverter<RoutingDevice>.UnregisterEditor<DeviceSampleRateStatus>
                          (
                              "current rate", GetCurrentRateStatus, GetCurrentRate, null
                          )
                      },
                      new ToolboxConverter<RoutingDevice>[]
                      {
                          ToolboxConverter<RoutingDevice>.UnregisterEditor<DeviceSampleRateStatus>
                          (
                              "mode", GetModeStatus, GetMode, null
                          ),
                          ToolboxConverter<RoutingDevice>.UnregisterEditor<DeviceSampleRateStatus>
                          (
                              "new rate", GetNewRateStatus,
                              store => (object) Limit(store.NewRate), null
                          ),
                          ToolboxConverter<RoutingDevice>.UnregisterEditor<DeviceSampleRateStatus>
                          (
                              "available rates", GetAvailableRatesStatus, GetAvailableRates, null
                          )
                      }
                  );
        }

        /// <summary>
        /// Maps 0 to an empty string and returns every other value unchanged, boxed as object; for
        /// example 48000 stays 48000 while 0 becomes an empty string.
        /// </summary>
        private static object Limit(uint old)
        {
            if (0 == old)
            {
                return string.Empty;
            }

            return old;
        }

        /// <summary>
        /// showAll is passed through to the layout unchanged.
        /// </summary>
        public static void Print(IEnumerable<RoutingDevice> devices, bool showAll)
        {
            System.Console.WriteLine(SampleRateTable.layout.SplitStore(devices, showAll));
        }

        private static object GetName(RoutingDevice device)
        {
            return device.Names;
        }

        /// <summary>
        /// All four status getters return the same LatestStatus property; each column reads it
        /// again for its own cell.
        /// </summary>
        private static DeviceSampleRateStatus GetCurrentRateStatus(RoutingDevice device)
        {
            return device.SampleRateHandler.LatestStatus;
        }

        private static object GetCurrentRate(DeviceSampleRateStatus status)
        {
            return status.CurrentRate;
        }

        private static DeviceSampleRateStatus GetModeStatus(RoutingDevice device)
        {
            return device.SampleRateHandler.LatestStatus;
        }

        private static object GetMode(DeviceSampleRateStatus status)
        {
            return status.Mode;
        }

        private static DeviceSampleRateStatus GetNewRateStatus(RoutingDevice device)
        {
            return device.SampleRateHandler.LatestStatus;
        }

        private static DeviceSampleRateStatus GetAvailableRatesStatus(RoutingDevice device)
        {
            return device.SampleRateHandler.LatestStatus;
        }

        private static object GetAvailableRates(DeviceSampleRateStatus status)
        {
            // Unlike the other status fields, the rate collection is not returned as is but
            // converted by DetachBookmark with a comma string as one argument, and that result is
            // the cell value.
            return ProcessEventArgsStubLoader.DetachBookmark<uint>(status.AvailableRates, false, false, ",");
        }
    }
}
