/*
 * Builds MADI port drivers from the net domains of a blacklight port and numbers them by position
 * through IndexOnHost. DisconnectNetwork builds main-core drivers for rank NOT and backup-core
 * drivers for rank BACKUP. FormatLine builds secondary drivers whose index is shifted by
 * PortDifference. All results are lazy Select queries, so each enumeration constructs fresh driver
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
    internal static class SelectionEditor
    {
        public static readonly int PortDifference = AssignerRegularityHelper.Max(AssignerRegularity.AR42) * 8;

        public static IEnumerable<PrimaryMadiPortDriver> DisconnectNetwork(
            BlacklightPortNetDomains netDomains, RedundancyRank dspCoreRedundancyRank)
        {
            switch (dspCoreRedundancyRank)
            {
                case RedundancyRank.NOT:
                    return CreateMainDspCorePorts(netDomains);
                case RedundancyRank.BACKUP:
                    return CreateBackupDspCorePorts(netDomains);
                // Any rank other than NOT or BACKUP throws, so callers may pass only those two.
                default:
                    throw new ArgumentOutOfRangeException(nameof(dspCoreRedundancyRank));
            }
        }

        static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDspCorePorts(
            BlacklightPortNetDomains netDomains) =>
            netDomains.MadiPortsNetDomains.Select(
                (
                    domains, i) => new MainDspCorePrimaryMadiPortDriver(domains) { IndexOnHost = i });

        /// <summary>
        /// Unlike the main-core driver, the backup driver is given only the domain's connector, not
        /// the whole domain.
        /// </summary>
        static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDspCorePorts(
            BlacklightPortNetDomains netDomains) =>
            netDomains.MadiPortsNetDomains.Select(
                (domains, i) =>
                    new BackupDspCorePrimaryMadiPortDriver(domains.MadiConnector)
                    {
                        IndexOnHost =
                            i
                    });

        /// <summary>
        /// A connector with Index 3 gets driver index 3 + PortDifference, while IndexOnHost stays
        /// its position in the sequence.
        /// </summary>
        public static IEnumerable<SecondaryMadiPortDriver> FormatLine(
            BlacklightPortNetDomains netDomains, RedundancyRank rank) => netDomains
            .MadiPortsNetDomains.Select(p => p.MadiConnector)
            .Select((
                connector, i) => new SecondaryMadiPortDriver(
                    connector.Index
                    + PortDifference,
                    rank) { IndexOnHost = i });
    }
}
