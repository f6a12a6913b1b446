/*
 * Builds the MADI port driver sequences for a Blacklight host from its per-port net domains.
 * ClearServer picks main or backup primary drivers by redundancy rank, and PublishGroup builds
 * secondary drivers whose index is shifted by handlerCount. In every sequence, IndexOnHost is the
 * zero-based position of the port in MadiPortsNetDomains. The results are deferred LINQ
 * projections, so drivers are created only when enumerated, and a second enumeration creates new
 * driver objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using RedundancyRank = PRIRORA.NetworkTypes.Redundancy.RedundancyRank;

namespace Blacklight
{
    static class DeploymentSerializer
    {
        /// <summary>
        /// Offset added to each connector index for secondary drivers, equal to eight times
        /// AssignerRegularityHelper.Max for System. For example, if that were 8, connector index 2
        /// would give a secondary index of 66.
        /// </summary>
        public static readonly int handlerCount = AssignerRegularityHelper.Max( AssignerRegularity.System ) * 8;

        public static IEnumerable<PrimaryMadiPortDriver> ClearServer( BlacklightPortNetDomains portNetDomains, RedundancyRank redundancyRank )
        {
            switch ( redundancyRank )
            {
            case RedundancyRank.Main:
                return CreateMainDspCoreDrivers( portNetDomains );
            case RedundancyRank.Backup:
                return CreateBackupDspCoreDrivers( portNetDomains );
            default:
                // Ranks other than Main and Backup throw rather than yield an empty sequence.
                throw new ArgumentOutOfRangeException( "dspCoreRedundancyRank" );
            }
        }

        static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDspCoreDrivers( BlacklightPortNetDomains portNetDomains )
        {
            return portNetDomains.MadiPortsNetDomains.Select( ( netDomains, portNumber ) =>
            {
                // Main drivers receive the whole net-domain entry, with null as the second
                // argument.
                return new MainDspCorePrimaryMadiPortDriver(netDomains, null)
                {
                    IndexOnHost = portNumber
                };
            } );
        }

        static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDspCoreDrivers( BlacklightPortNetDomains portNetDomains )
        {
            return portNetDomains.MadiPortsNetDomains.Select( ( netDomains, portNumber ) =>
            {
                // Backup drivers receive only the connector, not the full net-domain entry.
                return new BackupDspCorePrimaryMadiPortDriver(netDomains.MadiConnector)
                {
                    IndexOnHost = portNumber
                };
            } );
        }

        public static IEnumerable<SecondaryMadiPortDriver> PublishGroup( BlacklightPortNetDomains portNetDomains, RedundancyRank redundancyRank )
        {
            // Projecting to connectors first makes the second Select's index the port position,
            // used for IndexOnHost.
            return portNetDomains.MadiPortsNetDomains.Select( _ => _.MadiConnector )
                .Select( ( madiConnector, portNumber ) => new SecondaryMadiPortDriver( madiConnector.Index + DeploymentSerializer.handlerCount, redundancyRank )
                {
                    IndexOnHost = portNumber
                } );
        }
    }
}
