using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace Blacklight
{
    /// <summary>
    /// Controls Node type ports.
    /// </summary>
    static class NodeFactory
    {
        /// <summary>
        /// Secondary port indices are shifted by this many positions so they do not overlap the
        /// primary indices. It is the Max of AssignerRegularity.ORDER_IS_IMPORTANT multiplied by
        /// the bits in a byte, and it is computed once when the class is initialised.
        /// </summary>
        public static readonly int NODE_PORT_OFFSET = AssignerRegularityHelper.Max(AssignerRegularity.ORDER_IS_IMPORTANT) * Bit.BITS_IN_BYTE;
        
        /// <summary>
        /// Build the MADI ports for "no device" operation.
        /// </summary>
        /// <param name="blacklightPort">The controlling port.</param>
        /// <param name="dspCoreRedundancyRank">The MADI ports redundancy rank.</param>
        /// <returns>NONE-configured ports.</returns>
        public static IEnumerable<PrimaryMadiPortDriver> BuildPrimaryNode(BlacklightPortNetDomains blacklightPort, RedundancyRank dspCoreRedundancyRank)
        {
            // Only Main and Backup are valid here. Any other rank throws
            // ArgumentOutOfRangeException instead of returning an empty set of ports.
            switch (dspCoreRedundancyRank)
            {
                case RedundancyRank.Main:
                    return CreateMainTypeMadi(blacklightPort);
                case RedundancyRank.Backup:
                    return CreateBackupTypeMadi(blacklightPort);
                default:
                    throw new System.ArgumentOutOfRangeException("dspCoreRedundancyRank");
            }
        }

        /// <summary>
        /// Build the MADI ports for "no device" operation, with the "MAIN" redundancy state.
        /// </summary>
        /// <param name="blacklight">The controlling port.</param>
        /// <returns>NONE-configured, MAIN ports.</returns>
        private static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainTypeMadi(BlacklightPortNetDomains blacklight)
        {
            // The sequence is lazy, so the drivers are rebuilt every time it is enumerated.
            // Callers that need stable instances must materialise it once.
            return blacklight.MadiPortsNetDomains.Select((mp , index) => new MainDspCorePrimaryMadiPortDriver(mp) { IndexOnHost = index });
        }

        /// <summary>
        /// Build the MADI ports for "no device" operation, with the "backup" redundancy state.
        /// </summary>
        /// <param name="blacklight">The controlling port.</param>
        /// <returns>NONE-configured, BACKUP ports.</returns>
        private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupTypeMadi(BlacklightPortNetDomains blacklight)
        {
            // Backup drivers are built from the MadiConnector alone, not from the whole net domain
            // that main drivers receive.
            return blacklight.MadiPortsNetDomains.Select((mp , index) => new BackupDspCorePrimaryMadiPortDriver(mp.MadiConnector) { IndexOnHost = index });
        }

        /// <summary>
        /// Build the MADI receivers for "no device" operation.
        /// </summary>
        /// <param name="blacklight">The controlling port.</param>
        /// <param name="redundancyStatus">The MADI ports redundancy status.</param>
        /// <returns>NONE-configured secondary ports.</returns>
        public static IEnumerable<SecondaryMadiPortDriver> BuildSecondaryNode(BlacklightPortNetDomains blacklight, RedundancyRank redundancyStatus)
        {
            // Each secondary driver takes the connector's port, lock-status and redundancy-status
            // indices shifted by NODE_PORT_OFFSET. For example, a connector at index 2 with an
            // offset of 16 gives index 18. IndexOnHost keeps the unshifted order in which ports
            // are enumerated.
            return blacklight.MadiPortsNetDomains.Select(mp => mp.MadiConnector).Select((mp , index) => new SecondaryMadiPortDriver(mp.Index + NODE_PORT_OFFSET, mp.LockStatusIndex + NODE_PORT_OFFSET, mp.RedundancyStatusIndex + NODE_PORT_OFFSET, redundancyStatus) { IndexOnHost = index });
        }
    }
}
