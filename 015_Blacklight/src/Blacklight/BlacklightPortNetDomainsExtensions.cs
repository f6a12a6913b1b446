/*
 * Builds the Madi port drivers for a Blacklight host, one driver per entry of MadiPortsNetDomains.
 * The DSP core's redundancy rank picks which kind of primary driver is made, while secondary
 * drivers take the rank as a constructor argument. Each factory returns a deferred LINQ sequence,
 * so new driver objects are created every time the result is enumerated.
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
    internal static class BlacklightPortNetDomainsExtensions
    {
        /// <summary>
        /// Computed once when the type is initialized. For example, if Max returned 4, the offset
        /// would be 32 and connector index 2 would give secondary index 34.
        /// </summary>
        public static readonly int SecondaryMadiPortIndexOffset = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight) * 8;

        /// <summary>
        /// Any rank other than Main or Backup throws ArgumentOutOfRangeException when this is
        /// called, not when the sequence is enumerated.
        /// </summary>
        public static IEnumerable<PrimaryMadiPortDriver> CreatePrimaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains, RedundancyRank dspCoreRedundancyRank)
        {
            switch (dspCoreRedundancyRank)
            {
                case RedundancyRank.Main:

                    return portNetDomains.CreateMainDspCorePrimaryMadiPortDrivers();

                case RedundancyRank.Backup:

                    return portNetDomains.CreateBackupDspCorePrimaryMadiPortDrivers();

                default:

                    throw new ArgumentOutOfRangeException(nameof(dspCoreRedundancyRank));
            }
        }

        private static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDspCorePrimaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains)
        {
            return portNetDomains.MadiPortsNetDomains.Select((madiPortNetDomains, index) => new MainDspCorePrimaryMadiPortDriver(madiPortNetDomains) { IndexOnHost = index });
        }

        private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDspCorePrimaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains)
        {
            // Unlike the main variant, the backup driver receives only the connector, not the
            // whole net-domain entry.
            return portNetDomains.MadiPortsNetDomains.Select((madiPortNetDomains, index) => new BackupDspCorePrimaryMadiPortDriver(madiPortNetDomains.MadiConnector) { IndexOnHost = index });
        }

        public static IEnumerable<SecondaryMadiPortDriver> CreateSecondaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains, RedundancyRank dspCoreRedundancyRank)
        {
            // IndexOnHost is the position in the sequence, but the constructor gets the
            // connector's own Index plus the offset. The rank is passed through without the check
            // that primaries get.
            return portNetDomains
                .MadiPortsNetDomains
                .Select(madiPortNetDomains => madiPortNetDomains.MadiConnector)
                .Select(
                    (madiConnector, index) => new SecondaryMadiPortDriver(madiConnector.Index + SecondaryMadiPortIndexOffset, dspCoreRedundancyRank)
                    {
                        IndexOnHost = index,
                    });
        }
    }
}
