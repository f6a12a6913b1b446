/*
 * Turns the MADI port net domains of a Blacklight port into MADI port drivers, one per domain.
 * Each driver's IndexOnHost is its position in the domain sequence. The kind of primary driver is
 * chosen by DSP core redundancy rank. Secondary drivers take the given rank and an index shifted
 * by a fixed offset. All results are lazy Select queries, so every enumeration creates new driver
 * objects.
 */
namespace Blacklight
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.Blacklight;
    using PRIRORA.BulkIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Redundancy;

    /// <summary>
    /// Creates MADI port drivers for the MADI port net domains of a Blacklight port.
    /// </summary>
    internal static class TreeNodeScope
    {
        /// <summary>
        /// Offset added to a connector's index to form a secondary driver's index: the largest
        /// AgioPortsPerCard value times 8.
        /// </summary>
        public static readonly int SecondaryPortIndexOffset = PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.AgioPortsPerCard) * 8;

        public static IEnumerable<PrimaryMadiPortDriver> ExtractControl(
            BlacklightPortNetDomains netDomains,
            RedundancyRank dspCoreRedundancyRank)
        {
            switch (dspCoreRedundancyRank)
            {
                case RedundancyRank.MainDspCore:
                    return EnableQueue(netDomains);

                case RedundancyRank.BackupDspCore:
                    return AddInstance(netDomains);

                default:
                    // Any rank other than main or backup core throws.
                    throw new ArgumentOutOfRangeException("dspCoreRedundancyRank");
            }
        }
        private static IEnumerable<MainDspCorePrimaryMadiPortDriver> EnableQueue(BlacklightPortNetDomains blacklightPortNetDomains)
        {
            return
                blacklightPortNetDomains.MadiPortsNetDomains.Select(
                    (madiPortNetDomain, index) => new MainDspCorePrimaryMadiPortDriver(madiPortNetDomain, default(IMadiPortEnvironment)) { IndexOnHost = index });
        }

        private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> AddInstance(BlacklightPortNetDomains blacklightPortNetDomains)
        {
            return
                blacklightPortNetDomains.MadiPortsNetDomains.Select(
                    (madiPortNetDomain, index) => new BackupDspCorePrimaryMadiPortDriver(madiPortNetDomain.MadiConnector) { IndexOnHost = index });
        }

        public static IEnumerable<SecondaryMadiPortDriver> BatchBuildMemory(
            BlacklightPortNetDomains blacklightPortNetDomains,
            RedundancyRank dspRedundancy)
        {
            return
                blacklightPortNetDomains.MadiPortsNetDomains.Select(manager => manager.MadiConnector).Select(
                    (madiConnector, index) =>
                    new SecondaryMadiPortDriver(madiConnector.Index + SecondaryPortIndexOffset, dspRedundancy)
                    {
                        IndexOnHost = index
                    });
        }
    }
}
