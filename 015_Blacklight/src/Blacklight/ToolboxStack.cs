/*
 * Builds sequences of MADI port drivers for a Blacklight port from its net domains. FindStore
 * creates primary drivers of the main or backup DSP core kind according to the redundancy rank.
 * ConnectEmulator creates secondary drivers whose indices are shifted by queryHeader. In every
 * case IndexOnHost is the position of the port's domains in MadiPortsNetDomains, and because the
 * sequences are lazy Select queries, each enumeration constructs new driver objects.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace Blacklight
{
    internal static class ToolboxStack
    {
        /// <summary>
        /// Shift added to the connector, lock status and redundancy status indices of secondary
        /// drivers. It is computed once when the type is initialized.
        /// </summary>
        public static readonly int queryHeader = PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.Thursday) * 8;

        public static IEnumerable<PrimaryMadiPortDriver> FindStore(BlacklightPortNetDomains netDomains, RedundancyRank dspCoreRedundancyRank)
        {
            // Only Main and Backup are accepted. Any other rank throws ArgumentOutOfRangeException
            // at call time, before any sequence is returned.
            switch (dspCoreRedundancyRank)
            {
                case RedundancyRank.Main:
                    return CreateMainDspCoreDrivers(netDomains);
                case RedundancyRank.Backup:
                    return CreateBackupDspCoreDrivers(netDomains);
                default:
                    throw new System.ArgumentOutOfRangeException(nameof (dspCoreRedundancyRank));
            }
        }

        private static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDspCoreDrivers(BlacklightPortNetDomains netDomains)
        {
            // Main drivers receive the full port domains and a null IMadiPortEnvironment.
            return netDomains.MadiPortsNetDomains.Select((portDomains, index) =>
                                                             new MainDspCorePrimaryMadiPortDriver(portDomains, (IMadiPortEnvironment) null)
                                                             {
                                                                 IndexOnHost = index
                                                             });
        }

        private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDspCoreDrivers(BlacklightPortNetDomains netDomains)
        {
            // Backup drivers receive only the port's MadiConnector.
            return netDomains.MadiPortsNetDomains.Select((portDomains, index) =>
                                                             new BackupDspCorePrimaryMadiPortDriver(portDomains.MadiConnector)
                                                             {
                                                                 IndexOnHost = index
                                                             });
        }

        public static IEnumerable<SecondaryMadiPortDriver> ConnectEmulator(BlacklightPortNetDomains netDomains, RedundancyRank redundancyRank)
        {
            // Example: the connector at position 2 with Index 5 yields a driver with IndexOnHost 2
            // and index 5 + queryHeader, and the same shift applies to its lock and redundancy
            // status indices. The given rank is passed to every driver.
            return netDomains.MadiPortsNetDomains.Select(portDomains => portDomains.MadiConnector).Select((connector, index) =>
                                                                                                      new SecondaryMadiPortDriver(
                                                                                                          connector.Index + ToolboxStack.queryHeader,
                                                                                                          connector.LockStatusIndex + ToolboxStack.queryHeader,
                                                                                                          connector.RedundancyStatusIndex + ToolboxStack.queryHeader,
                                                                                                          redundancyRank)
                                                                                                      {
                                                                                                          IndexOnHost = index
                                                                                                      });
        }
    }
}
