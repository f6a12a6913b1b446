/*
 * Builds MADI port driver sequences for a Blacklight host from its per-port net domains. Primary
 * drivers are chosen by the DSP core redundancy rank, Main or Backup, and any other rank throws
 * ArgumentOutOfRangeException. Secondary drivers reuse each port's connector, with its index,
 * lock-status index and redundancy-status index all shifted by the shared captionID offset. For
 * example, with an offset of N, a connector at index 3 becomes 3 + N. In every case IndexOnHost is
 * the port's position in MadiPortsNetDomains.
 */
namespace Blacklight
{
    using PRIRORA.Blacklight;
    using PRIRORA.BulkIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Redundancy;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Default set of MADI ports of blacklight device.
    /// </summary>
    internal static class DiskEditor
    {
        /// <summary>
        /// Gets the offset added to the indices of the secondary ports.
        /// </summary>
        public static readonly int captionID = AssignerRegularityHelper.Max(AssignerRegularity.Max) * 8;

        /// <summary>
        /// Creates the primary MADI port drivers for the given DSP core redundancy rank.
        /// </summary>
        public static IEnumerable<PrimaryMadiPortDriver> ReplaceDomain(BlacklightPortNetDomains netDomains, RedundancyRank dspCoreRedundancyRank) => dspCoreRedundancyRank switch
                                                                                                                                   {
                                                                                                                                       RedundancyRank.Main => CreateMainDspCorePorts(netDomains),
                                                                                                                                       RedundancyRank.Backup => CreateBackupDspCorePorts(netDomains),
                                                                                                                                       _ => throw new ArgumentOutOfRangeException(nameof(dspCoreRedundancyRank))
                                                                                                                                   };

        /// <summary>
        /// Main-core drivers receive the whole per-port net domain. Select is deferred, so each
        /// enumeration of the returned sequence constructs new driver objects, and enumerating it
        /// twice yields distinct instances.
        /// </summary>
        private static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDspCorePorts(BlacklightPortNetDomains netDomains) => netDomains.MadiPortsNetDomains.Select((portNetDomains, index) => new MainDspCorePrimaryMadiPortDriver(portNetDomains) { IndexOnHost = index });

        /// <summary>
        /// Backup-core drivers receive only the port's MadiConnector, not the rest of its net
        /// domain. IndexOnHost is still the zero-based position, so the first port gets 0 and the
        /// third gets 2.
        /// </summary>
        private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDspCorePorts(BlacklightPortNetDomains netDomains) => netDomains.MadiPortsNetDomains.Select((portNetDomains, index) => new BackupDspCorePrimaryMadiPortDriver(portNetDomains.MadiConnector) { IndexOnHost = index });

        /// <summary>
        /// Creates the secondary MADI port drivers for the given redundancy rank.
        /// </summary>
        public static IEnumerable<SecondaryMadiPortDriver> DisconnectEditor(BlacklightPortNetDomains netDomains, RedundancyRank redundancyRank) => netDomains.MadiPortsNetDomains.Select(portNetDomains => portNetDomains.MadiConnector).Select((connector, index) => new SecondaryMadiPortDriver(connector.Index + DiskEditor.captionID, connector.LockStatusIndex + DiskEditor.captionID, connector.RedundancyStatusIndex + DiskEditor.captionID, redundancyRank) { IndexOnHost = index });
    }
}
