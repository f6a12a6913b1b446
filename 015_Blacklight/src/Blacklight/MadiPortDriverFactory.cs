/*
 * Builds a card's MADI port drivers from its per-port net domains, one driver per domain, with
 * IndexOnHost set to the domain's position in the sequence. The DSP core's redundancy rank picks
 * which kind of primary driver is made. Secondary drivers reuse each connector's indices shifted
 * by a fixed offset. Every result is a deferred LINQ query, so each enumeration builds new driver
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace Blacklight
{
    internal static class MadiPortDriverFactory
    {
        /// <summary>
        /// Computed once at type initialization as the per-card maximum times 8; if that maximum
        /// were 4, connector index 1 would give a secondary index of 33.
        /// </summary>
        public static readonly int SecondaryIndexOffset = AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard) * 8;

        public static IEnumerable<PrimaryMadiPortDriver> CreatePrimaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains, RedundancyRank dspCoreRedundancyRank)
        {
            switch (dspCoreRedundancyRank)
            {
                case RedundancyRank.Main:
                    return CreateMainDspCorePrimaryMadiPortDrivers(portNetDomains);
                case RedundancyRank.Backup:
                    return CreateBackupDspCorePrimaryMadiPortDrivers(portNetDomains);
                default:
                    // Any rank other than Main or Backup is rejected here, before any query is
                    // built.
                    throw new ArgumentOutOfRangeException(nameof(dspCoreRedundancyRank));
            }
        }

        private static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDspCorePrimaryMadiPortDrivers(BlacklightPortNetDomains portNetDomains)
        {
            return portNetDomains.MadiPortsNetDomains.Select(
                (x, index) => new MainDspCorePrimaryMadiPortDriver(x, null) {IndexOnHost = index});
        }

        private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDspCorePrimaryMadiPortDrivers(BlacklightPortNetDomains portNetDomains)
        {
            return portNetDomains.MadiPortsNetDomains.Select(
                (x, index) => new BackupDspCorePrimaryMadiPortDriver(x.MadiConnector) {IndexOnHost = index});
        }

        public static IEnumerable<SecondaryMadiPortDriver> CreateSecondaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains, RedundancyRank redundancyRank)
        {
            // IndexOnHost is the plain position in the sequence, without the offset, while the
            // three status indices are offset; the rank is passed through unchanged.
            return portNetDomains.MadiPortsNetDomains.Select(x => x.MadiConnector).Select((x, index) => new SecondaryMadiPortDriver(x.Index + SecondaryIndexOffset, x.LockStatusIndex + SecondaryIndexOffset, x.RedundancyStatusIndex + SecondaryIndexOffset, redundancyRank) {IndexOnHost = index});
        }
    }
}
