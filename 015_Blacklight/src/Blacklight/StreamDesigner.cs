/*
 * Builds MADI port drivers for the MADI port net domains of a Blacklight port. JoinDirectory picks
 * the primary driver kind from the redundancy rank, while CheckPath builds secondary drivers for
 * either rank. Every driver gets its position in the domain sequence as IndexOnHost.
 */
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight
{
    static class StreamDesigner
    {
        /// <summary>
        /// This offset is added to each connector index when building secondary drivers.
        /// </summary>
        public static readonly Int32 CardBasedChannelCount =
            AssignerRegularityHelper.Max(AssignerRegularity.Dense) * 8;

        public static IEnumerable<PrimaryMadiPortDriver> JoinDirectory
            (BlacklightPortNetDomains netDomains, RedundancyRank rank)
        {
            switch (rank)
            {
                case RedundancyRank.Main:
                    return CreateMainDrivers(netDomains);
                case RedundancyRank.Backup:
                    return CreateBackupDrivers(netDomains);
                default:
                    // Any rank other than Main or Backup is rejected.
                    throw new ArgumentOutOfRangeException("dspCoreRedundancyRank");
            }
        }

        static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDrivers(BlacklightPortNetDomains netDomains)
        {
            // Select is deferred, so each enumeration of the result builds new driver objects.
            return netDomains
                .MadiPortsNetDomains.Select((n, i) => new MainDspCorePrimaryMadiPortDriver(n) { IndexOnHost = i });
        }
        static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDrivers(BlacklightPortNetDomains netDomains)
        {
            // Backup drivers receive only the connector, while main drivers receive the whole net
            // domain.
            return netDomains
                .MadiPortsNetDomains.Select((n, i) => new BackupDspCorePrimaryMadiPortDriver(n.MadiConnector) { IndexOnHost = i });
        }

        public static IEnumerable<SecondaryMadiPortDriver> CheckPath
            (BlacklightPortNetDomains netDomains, RedundancyRank rank)
        {
            return netDomains
                .MadiPortsNetDomains.Select(d => d.MadiConnector).Select
                ((d, i) => new SecondaryMadiPortDriver(d.Index + CardBasedChannelCount, rank) { IndexOnHost = i });
        }
    }
}
