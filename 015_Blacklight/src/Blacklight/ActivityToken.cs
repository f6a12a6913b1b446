/*
 * Builds MADI port driver sequences for one Blacklight terminal's MADI port net domains. It
 * returns either main or backup primary drivers, chosen by redundancy rank, and secondary drivers
 * whose number is the connector index plus a shared offset. Every sequence is a deferred LINQ
 * Select, so each enumeration constructs new driver objects.
 */
namespace Blacklight
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.Blacklight;
    using PRIRORA.BulkIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Redundancy;

    internal static class ActivityToken
    {
        /// <summary>
        /// Offset added to each connector index in UncheckMethod, computed once at type
        /// initialization as eight times the Blacklight maximum; for example a maximum of 2 gives
        /// 16.
        /// </summary>
        public static readonly int nextPropStore = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight) * 8;

        public static IEnumerable<PrimaryMadiPortDriver> PrintStub(BlacklightPortNetDomains terminal, RedundancyRank activityRank)
        {
            // Only Main and Backup are handled; any other rank throws before any sequence is
            // built.
            switch (activityRank)
            {
                case RedundancyRank.Main:
                    return CreateMainDspCorePorts(terminal);
                case RedundancyRank.Backup:
                    return CreateBackupDspCorePorts(terminal);
                default:
                    throw new System.ArgumentOutOfRangeException("dspCoreRedundancyRank");
            }
        }

        private static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDspCorePorts(BlacklightPortNetDomains terminal)
        {
            // IndexOnHost is the zero-based position in MadiPortsNetDomains order, not the
            // connector's own Index; main drivers receive the whole net domain.
            return terminal.MadiPortsNetDomains.Select((connectorNetDomain, index) =>
            {
                return new MainDspCorePrimaryMadiPortDriver(connectorNetDomain) { IndexOnHost = index };
            });
        }

        private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDspCorePorts(BlacklightPortNetDomains terminal)
        {
            return terminal.MadiPortsNetDomains.Select((connectorNetDomain, index) =>
            {
                // Backup drivers are built from the connector alone rather than from its net
                // domain.
                return new BackupDspCorePrimaryMadiPortDriver(connectorNetDomain.MadiConnector) { IndexOnHost = index };
            });
        }

        public static IEnumerable<SecondaryMadiPortDriver> UncheckMethod(BlacklightPortNetDomains terminal, RedundancyRank activityRank)
        {
            return terminal.MadiPortsNetDomains.Select(connectorNetDomain => connectorNetDomain.MadiConnector).Select((connector, index) =>
            {
                // The secondary number is connector.Index plus nextPropStore, so with an offset of
                // 16 connector 3 gives 19, while IndexOnHost still counts positions 0, 1, 2 and so
                // on; the rank is passed through unchecked.
                return new SecondaryMadiPortDriver(connector.Index + nextPropStore, activityRank) { IndexOnHost = index };
            });
        }
    }
}
