using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    /// <summary>
    /// Provides extension methods which build MADI port drivers for a Blacklight port.
    /// </summary>
    static class BlacklightMadiPortDrivers
    {
        /// <summary>
        /// Is the offset between a device's Primary port indices and its Secondary port indices.
        /// </summary>
        public static readonly int PrimaryToSecondaryPortOffset = AssignerRegularityHelper.Max((AssignerRegularity)42) * 8;


        /// <summary>
        /// Builds a list of MADI port drivers suitable for the given DSP core redundancy rank.
        /// </summary>
        /// <returns>A list of MADI port drivers suitable for the given DSP core redundancy rank.</returns>
        public static IEnumerable<PrimaryMadiPortDriver> CreatePrimaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains, Redundancy.RedundancyRank dspCoreRedundancyRank)
        {
            // Only the Normal and DspCoreRedundancy ranks have a primary driver set, so any other
            // rank throws rather than returning an empty sequence.
            switch (dspCoreRedundancyRank)
            {
                case Redundancy.RedundancyRank.Normal: return portNetDomains.CreateMainDspCorePrimaryMadiPortDrivers();
                case Redundancy.RedundancyRank.DspCoreRedundancy: return portNetDomains.CreateBackupDspCorePrimaryMadiPortDrivers();

                default:
                {
                    throw new ArgumentOutOfRangeException("dspCoreRedundancyRank");
                }
            }
        }

        /// <summary>
        /// Builds a list of primary MADI port drivers for the main DSP core.
        /// </summary>
        /// <returns>A list of MADI port drivers suitable for normal DSP core redundancy.</returns>
        static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDspCorePrimaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains)
        {
            // The index in MadiPortsNetDomains becomes IndexOnHost, so the order of the net
            // domains fixes each driver's host index.
            return portNetDomains.MadiPortsNetDomains.Select((madiPortNetDomains, index) => new MainDspCorePrimaryMadiPortDriver(madiPortNetDomains, null) { IndexOnHost = index });
        }

        /// <summary>
        /// Builds a list of primary MADI port drivers for the backup DSP core.
        /// </summary>
        /// <returns>A list of MADI port drivers suitable for backup DSP core redundancy.</returns>
        static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDspCorePrimaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains)
        {
            // The backup core driver is built from the MADI connector alone, while the main core
            // driver takes the whole net domain.
            return portNetDomains.MadiPortsNetDomains.Select((madiPortNetDomains, index) => new BackupDspCorePrimaryMadiPortDriver(madiPortNetDomains.MadiConnector) { IndexOnHost = index });
        }

        
        /// <summary>
        /// Builds a list of secondary MADI port drivers, offset from the primary port indices.
        /// </summary>
        /// <returns>A list of secondary MADI port drivers for the given redundancy rank.</returns>
        public static IEnumerable<SecondaryMadiPortDriver> CreateSecondaryMadiPortDrivers(this BlacklightPortNetDomains portNetDomains, Redundancy.RedundancyRank redundancyRank)
        {
            // Each hardware index (port, lock status, redundancy status) is shifted by the same
            // offset so secondary ports never share an index with primaries, while IndexOnHost
            // stays the plain zero-based position.
            return portNetDomains.MadiPortsNetDomains.Select(madiPortNetDomains => madiPortNetDomains.MadiConnector).Select((connector, index) => new SecondaryMadiPortDriver(connector.Index + PrimaryToSecondaryPortOffset, connector.LockStatusIndex + PrimaryToSecondaryPortOffset, connector.RedundancyStatusIndex + PrimaryToSecondaryPortOffset, redundancyRank) { IndexOnHost = index });
        }
}
}
