/*
 * Prints a ResourcesUsage as a console table with one row per Dante direction, showing the
 * direction along with the maximum bandwidth, channels in use and headroom from that direction's
 * BandwidthUsage.
 */
namespace PRIRORA.DualDomainRouting.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.CmdInterp.OutputFormatting;
    using Reporting;
    using SolraLor;

    public static class ResourcesUsagePrinter
    {
        /// <summary>
        /// Built once and reused for every call. Its rows are key/value pairs taken from a copy of
        /// the usage's dictionary, because the BandwidthUsageByDanteDirection property returns a
        /// new dictionary each time it is read.
        /// </summary>
        private static readonly Tabulator<KeyValuePair<SignalFlows, BandwidthUsage>> tabulator =
            new Tabulator<KeyValuePair<SignalFlows, BandwidthUsage>>(
                new ColumnDefinition<KeyValuePair<SignalFlows, BandwidthUsage>>("direction", pair => pair.Key),
                new ColumnDefinition<KeyValuePair<SignalFlows, BandwidthUsage>>("max", pair => pair.Value.MaximumBandwidth),
                new ColumnDefinition<KeyValuePair<SignalFlows, BandwidthUsage>>("usage", pair => pair.Value.ChannelsInUse),
                new ColumnDefinition<KeyValuePair<SignalFlows, BandwidthUsage>>("headroom", pair => pair.Value.Headroom));

        public static void Print(ResourcesUsage resourcesUsage)
        {
            // Always prints two rows, since every usage holds all Dante directions.
            Console.WriteLine(tabulator.Tabulate(resourcesUsage.BandwidthUsageByDanteDirection));
        }
    }
}
