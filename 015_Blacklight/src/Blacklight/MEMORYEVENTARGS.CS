namespace Blacklight
{
#region USING_DIRECTIVES

using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.BulkIO;
using PRIRORA.Blacklight;

#endregion

    /// <summary>
    /// MADI port index extensions.
    /// </summary>
    internal static class MemoryEventArgs
    {
        #region STATIC FIELDS

        /// <summary>
        ///     The offset added to a MADI connector index to obtain the index of its secondary MADI port.
        /// </summary>
        public static readonly int parentName = (int)AssignerRegularityHelper.Max(AssignerRegularity.SystemClock_48kHz) * 8;

        /// <summary>
        /// The factory of main DSP core primary MADI port drivers.
        /// </summary>
        private static Func<MadiPortNetDomains, int, MainDspCorePrimaryMadiPortDriver> mainDriverFactory;

        /// <summary>
        /// The factory of backup DSP core primary MADI port drivers.
        /// </summary>
        private static Func<MadiPortNetDomains, int, BackupDspCorePrimaryMadiPortDriver> backupDriverFactory;

        /// <summary>
        /// The selector of the MADI connector of a MADI port.
        /// </summary>
        private static Func<MadiPortNetDomains, MadiConnector> connectorSelector;

        #endregion

        #region STATICS

        /// <summary>
        /// Creates the primary MADI port drivers for a DSP core.
        /// </summary>
        /// <param name="domains">The blacklight port net domains.</param>
        /// <param name="dspCoreRedundancyRank">The DSP core redundancy rank.</param>
        /// <returns>The primary MADI port drivers.</returns>
        public static IEnumerable<PrimaryMadiPortDriver> CheckAction(
            BlacklightPortNetDomains domains,
            RedundancyRank dspCoreRedundancyRank)
        {
            switch (dspCoreRedundancyRank)
            {
                case RedundancyRank.Main:
                    return CreateMainDrivers(domains);
                case RedundancyRank.Backup:
                    return CreateBackupDrivers(domains);
                default:
                    throw new ArgumentOutOfRangeException("dspCoreRedundancyRank");
            }
        }

        /// <summary>
        /// Creates the primary MADI port drivers for the main DSP core.
        /// </summary>
        /// <param name="domains">The blacklight port net domains.</param>
        /// <returns>The primary MADI port drivers.</returns>
        private static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDrivers(BlacklightPortNetDomains domains)
        {
            MadiPortNetDomains[] madiDomains = domains.MadiPortsNetDomains;
            if (mainDriverFactory == null)
            {
                mainDriverFactory = MemoryEventArgs.CreateMainDriver;
            }

            return madiDomains.Select(mainDriverFactory);
        }

        /// <summary>
        /// Creates the primary MADI port drivers for the backup DSP core.
        /// </summary>
        /// <param name="domains">The blacklight port net domains.</param>
        /// <returns>The primary MADI port drivers.</returns>
        private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDrivers(BlacklightPortNetDomains domains)
        {
            MadiPortNetDomains[] madiDomains = domains.MadiPortsNetDomains;
            if (backupDriverFactory == null)
            {
                backupDriverFactory = MemoryEventArgs.CreateBackupDriver;
            }

            return madiDomains.Select(backupDriverFactory);
        }

        /// <summary>
        /// Creates the secondary MADI port drivers.
        /// </summary>
        /// <param name="domains">The blacklight port net domains.</param>
        /// <param name="redundancyRank">The redundancy rank.</param>
        /// <returns>The secondary MADI port drivers.</returns>
        public static IEnumerable<SecondaryMadiPortDriver> ReduceBuilder(
            BlacklightPortNetDomains domains, 
            RedundancyRank redundancyRank)
        {
            SecondaryDriverFactory factory = new SecondaryDriverFactory();
            factory.redundancyRank = redundancyRank;
            MadiPortNetDomains[] madiDomains = domains.MadiPortsNetDomains;
            if (connectorSelector == null)
            {
                connectorSelector = MemoryEventArgs.GetMadiConnector;
            }

            return madiDomains.Select(connectorSelector).Select(factory.Create);            
        }
        #endregion

        #region  STATICS

        /// <summary>
        /// Creates a main DSP core primary MADI port driver.
        /// </summary>
        /// <param name="madiDomains">The MADI port net domains.</param>
        /// <param name="index">The index on the host.</param>
        /// <returns>The port driver.</returns>
        private static MainDspCorePrimaryMadiPortDriver CreateMainDriver(MadiPortNetDomains madiDomains, int index)
        {
            MainDspCorePrimaryMadiPortDriver driver = new MainDspCorePrimaryMadiPortDriver(madiDomains);
            driver.IndexOnHost = index;
            return driver;
        }

        /// <summary>
        /// Creates a backup DSP core primary MADI port driver.
        /// </summary>
        /// <param name="madiDomains">The MADI port net domains.</param>
        /// <param name="index">The index on the host.</param>
        /// <returns>The port driver.</returns>
        private static BackupDspCorePrimaryMadiPortDriver CreateBackupDriver(MadiPortNetDomains madiDomains, int index)
        {
            BackupDspCorePrimaryMadiPortDriver driver = new BackupDspCorePrimaryMadiPortDriver(madiDomains.MadiConnector);
            driver.IndexOnHost = index;
            return driver;
        }

        /// <summary>
        /// Gets the MADI connector of a MADI port.
        /// </summary>
        /// <param name="madiDomains">The MADI port net domains.</param>
        /// <returns>The MADI connector.</returns>
        private static MadiConnector GetMadiConnector(MadiPortNetDomains madiDomains)
        {
            return madiDomains.MadiConnector;
        }
        #endregion

        #region OTHER_MEMBERS
        /// <summary>
        /// Creates secondary MADI port drivers for a redundancy rank.
        /// </summary>
        private sealed class SecondaryDriverFactory
        {
            #region FIELDS
            /// <summary>
            ///     The redundancy rank.
            /// </summary>            
            public RedundancyRank redundancyRank;
            #endregion
            #region METHODS
            /// <summary>
            /// Creates a secondary MADI port driver.
            /// </summary>
            /// <param name="connector">The MADI connector.</param>
            /// <param name="index">The index on the host.</param>
            /// <returns>The port driver.</returns>
            public SecondaryMadiPortDriver Create(MadiConnector connector, int index)
            {
                SecondaryMadiPortDriver driver = new SecondaryMadiPortDriver(connector.Index + MemoryEventArgs.parentName, this.redundancyRank);
                driver.IndexOnHost = index;
                return driver;
            }
            #endregion
        }
        #endregion
    }
}
