/*
 * Builds MADI port driver sequences from the MadiPortsNetDomains of a BlacklightPortNetDomains.
 * ClonePane chooses main or backup primary drivers by redundancy rank. CloseStub builds secondary
 * drivers whose first constructor argument is the connector index offset by categoryHeader. Each
 * driver gets IndexOnHost equal to its position in that list. All sequences are deferred LINQ
 * projections, so each enumeration constructs new driver objects.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;

namespace Blacklight
{
    /// <summary>
    /// Worker class for \ref BlacklightPortNetDomains
    /// </summary>
    internal static class FormService
    {
        /// <summary>
        /// Computed once when the type is first used; CloseStub adds it to each connector Index, so
        /// a connector with Index 3 yields 3 plus this value.
        /// </summary>
        public static readonly int categoryHeader = PRIRORA.NetworkTypes.AssignerRegularityHelper.Max((PRIRORA.NetworkTypes.AssignerRegularity)42) * 8;

        public static IEnumerable<PrimaryMadiPortDriver> ClonePane(BlacklightPortNetDomains blacklightPortNetDomains, PRIRORA.NetworkTypes.Redundancy.RedundancyRank dspCoreRedundancyRank)
        {
            switch (dspCoreRedundancyRank)
            {
                case PRIRORA.NetworkTypes.Redundancy.RedundancyRank.Main:
                    return CreateMainPorts(blacklightPortNetDomains);
                case PRIRORA.NetworkTypes.Redundancy.RedundancyRank.Backup:
                    return CreateBackupPorts(blacklightPortNetDomains);
                default:
                    // Any rank other than Main or Backup throws here, before any driver is
                    // created.
                    throw new System.ArgumentOutOfRangeException("dspCoreRedundancyRank");
            }
        }

        /// <summary>
        /// Main drivers wrap the whole net domain entry.
        /// </summary>
        private static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainPorts(BlacklightPortNetDomains blacklightPortNetDomains)
        {
            // This crazy up-cast list is so everything else can just use PrincipalMadiPortDrivers without point people back to the single devices
            return blacklightPortNetDomains.MadiPortsNetDomains
                .Select((madiPort, index) => new MainDspCorePrimaryMadiPortDriver(madiPort)
                {
                    IndexOnHost = index
                });
        }

        /// <summary>
        /// Backup drivers receive only the entry's MadiConnector.
        /// </summary>
        private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupPorts(BlacklightPortNetDomains blacklightPortNetDomains)
        {
            return blacklightPortNetDomains.MadiPortsNetDomains
                .Select((madiPort, index) => new BackupDspCorePrimaryMadiPortDriver(madiPort.MadiConnector)
                {
                    IndexOnHost = index
                });
        }

        /// <summary>
        /// Every secondary driver carries the given rank unchanged; the second Select supplies the
        /// position used for IndexOnHost.
        /// </summary>
        public static IEnumerable<SecondaryMadiPortDriver> CloseStub(BlacklightPortNetDomains blacklightPortNetDomains, PRIRORA.NetworkTypes.Redundancy.RedundancyRank redundancyRank)
        {
            return blacklightPortNetDomains.MadiPortsNetDomains
                .Select(madiPort => madiPort.MadiConnector)
                .Select((mainMadiPort, index) => new SecondaryMadiPortDriver(mainMadiPort.Index + FormService.categoryHeader, redundancyRank)
                {
                    IndexOnHost = index
                });
        }
    }

}
