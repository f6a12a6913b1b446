/*
 * Builds the driver objects for one Blacklight port. It yields a primary driver and, when
 * redundant Blacklight is supported, a secondary driver, and it registers each one in
 * BlacklightPortDriversRegistry as it is produced. The main-rank entry point runs the sequence at
 * once and passes its primary drivers to the TDM channel assigner. The backup-rank entry point
 * returns the lazy sequence, so its drivers exist only once the caller enumerates it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class BlacklightPortFactory
    {
        #region Static Fields

        /// <summary>
        /// Offset added to a port index to get the backup driver's GlobalIndex, so backup indices
        /// sit above the primary ones; with offset N, port index 2 gives primary 2 and backup 2 +
        /// N.
        /// </summary>
        private static readonly int NumberOfReservedPortsInHardwareRange = BulkIOConstants.MaxMadiPortsPerBlacklightPort;

        #endregion

        #region Fields

        private readonly IBlacklightEnvironment _global;

        private readonly DeviceTypeMapping _registryPort;

        /// <summary>
        /// Channel assigner that receives the primary drivers built for the main DSP core rank; the
        /// backup path never uses it.
        /// </summary>
        private readonly BlacklightTdmChannelAssigner debug;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// MEF builds this through the importing constructor, and the shared creation policy gives
        /// one instance per container.
        /// </summary>
        [ImportingConstructor]
        private BlacklightPortFactory(
            IBlacklightEnvironment nameToken,
            DeviceTypeMapping reasonCount,
            BlacklightTdmChannelAssigner syncObjectLength)
        {
            _global = nameToken;
            _registryPort = reasonCount;
            this.debug = syncObjectLength;
        }

        #endregion

        #region Public Methods and Operators

        public IEnumerable<BlacklightPortDriver> BuildMainDspCoreBlacklightPortDrivers(
            int blacklightPortIndex, BlacklightPortNetDomains blacklightPortNetDomains)
        {
            PriroraAssert.Assert(blacklightPortNetDomains != null, "blacklightPortNetDomains != null");

            // ToArray runs the iterator exactly once. The drivers are then built and registered
            // before the assigner sees them, and the returned array holds those same objects
            // instead of a sequence that would create and register new drivers on each
            // enumeration.
            var blacklightPortDrivers =
                this.BuildBlacklightPortDrivers(
                    blacklightPortIndex, blacklightPortNetDomains, RedundancyRank.Main)
                    .ToArray();
            debug.RegisterAssignments(
                blacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>());
            return blacklightPortDrivers;
        }

        public IEnumerable<BlacklightPortDriver> BuildBackupDspCoreBlacklightPortDrivers(
            int blacklightPortIndex, BlacklightPortNetDomains blacklightPortNetDomains)
        {
            PriroraAssert.Assert(blacklightPortNetDomains != null, "blacklightPortNetDomains != null");

            // This hands back the lazy iterator unchanged: nothing is built or registered until it
            // is enumerated, and each enumeration builds and registers a fresh set.
            return this.BuildBlacklightPortDrivers(
                blacklightPortIndex, blacklightPortNetDomains, RedundancyRank.Backup);
        }

        /// <summary>
        /// Iterator that yields the primary driver first and the backup driver second, if there is
        /// one.
        /// </summary>
        public IEnumerable<BlacklightPortDriver> BuildBlacklightPortDrivers(
            int blacklightPortIndex,
            BlacklightPortNetDomains blacklightPortNetDomains,
            RedundancyRank dspCoreRedundancyRank)
        {
            PrimaryBlacklightPortDriver primaryBlacklightPort;

                // Create primary/main Blacklight port
                // ------------------------------------
                PriroraAssert.Assert(blacklightPortNetDomains != null, "blacklightPortNetDomains != null");
                // The single option decides both whether a backup driver is yielded and which
                // prefix the primary name gets.
                var areBackupBlacklightPortsAvailable = Options.Options.SupportsRedundantBlacklight;
                var blacklightPortNumber = blacklightPortIndex + 1;
            // The primary's GlobalIndex equals the port index. Example: index 0 gives number 1, so
            // the name is "Main port 1" with redundancy support and "Blacklight port 1" without
            // it.
            primaryBlacklightPort = new PrimaryBlacklightPortDriver(
                        blacklightPortIndex,
                        blacklightPortNetDomains,
                        this._global,
                        this._registryPort,
                        dspCoreRedundancyRank) { GlobalIndex = blacklightPortIndex, Name = new StringBuilder(areBackupBlacklightPortsAvailable ? "Main" : "Blacklight").Append(" port " + blacklightPortNumber).ToString() };
                    // Registration happens before the yield, so the primary is registered even if
                    // the consumer stops after the first element.
                    BlacklightPortDriversRegistry.AddCommand(primaryBlacklightPort);

                    yield return primaryBlacklightPort;

                    if (areBackupBlacklightPortsAvailable)
                    {
                        // The backup driver gets only the index and the rank, and it is named like
                        // "Backup port 1" for index 0.
                        var backupBlacklightPort = new SecondaryBlacklightPortDriver(
                blacklightPortIndex, dspCoreRedundancyRank) { GlobalIndex = blacklightPortIndex + NumberOfReservedPortsInHardwareRange, Name = "Backup port " + blacklightPortNumber };
                        BlacklightPortDriversRegistry.AddCommand(backupBlacklightPort);

                        yield return backupBlacklightPort;
                    }
            
        }

        #endregion
    }
}
