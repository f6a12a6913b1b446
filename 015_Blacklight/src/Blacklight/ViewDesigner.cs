/*
 * Extension helpers that find blacklight port drivers by global index and resolve a port's device
 * type. A redundant-environment event index is mapped to a global port index and looked up by
 * rank. When redundancy is enabled, a non-primary port takes its device type from the primary
 * partner that shares its range index and core rank.
 */
using System;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace Blacklight
{
    internal static class ViewDesigner
    {
        const int ZyoCompatibility = 2;
        static readonly int PortFactorInEachPortSet =
            AssignerRegularityHelper.Max(AssignerRegularity.AR42);

        /// <summary>
        /// Even indices map to 0, 1, 2 and so on. Odd ones start at PortFactorInEachPortSet, so
        /// index 1 gives that factor and index 5 gives the factor plus 2.
        /// </summary>
        static int ToGlobalPortIndex(int index) =>
            index % 2 == 0
                ? index / 2
                : (index + 1) / 2 + PortFactorInEachPortSet - 1;

        public static BlacklightPortDriver LoadCondition(
            this BlacklightPortDriversRegistry registry, int globalIndex,
            RedundancyRank rank) =>
            registry.GetPortByGlobalIndex(rank, globalIndex);

        public static BlacklightPortDriver LoadCondition(
            this BlacklightPortDriversRegistry registry,
            RedundantEnvironmentResourceEventArgs args)
        {
            var rank = args.EnvironmentRedundancyRank;
            return LoadCondition(
                registry,
                ToGlobalPortIndex(
                    args.Index),
                rank);
        }

        public static bool FormatLine(
            this BlacklightPortDriversManager manager) =>
            !manager.IsRedundancyEnabled;

        /// <summary>
        /// Finds the first other driver with the same IndexInRange and core rank but a different
        /// GlobalIndex, or null if there is none.
        /// </summary>
        public static BlacklightPortDriver CheckMenu(
            this BlacklightPortDriversManager manager,
            BlacklightPortDriver port) =>
            manager.AllBlacklightPortDrivers.FirstOrDefault(
                other => other.IndexInRange == port.IndexInRange
                         && other.DspCoreRedundancyRank == port.DspCoreRedundancyRank
                         && !(other.GlobalIndex == port.GlobalIndex));

        public static BlacklightDeviceType NavigateLine(this BlacklightPortDriversManager manager,
            BlacklightPortDriver port)
        {
            // A primary port reports its own configured type. For other ports the result is
            // Unknown when redundancy is disabled or the partner is missing or not primary.
            if (port is PrimaryBlacklightPortDriver)
                return port.ConfiguredDeviceType ?? BlacklightDeviceType.Unknown;

            if (manager.FormatLine())
                return BlacklightDeviceType.Unknown;

            var partner = manager.CheckMenu(port);
            return partner is PrimaryBlacklightPortDriver
                ? partner.ConfiguredDeviceType ?? BlacklightDeviceType.Unknown
                : BlacklightDeviceType.Unknown;
        }
    }
}
