using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.BulkIO
{
    // Driver object that provides access to a sub-host representing backup/main DSP-Core I/O port pair.
    public sealed class SecondaryMadiPortDriver : MadiPortDriver
    {
        private readonly RedundancyRank redundancyRank;

        public SecondaryMadiPortDriver(int globalIndex, int lockStatusIndex, int redundancyStatusIndex,
            RedundancyRank redundancyRank) : base(globalIndex, lockStatusIndex, redundancyStatusIndex)
        {
            // The rank is fixed at construction.
            this.redundancyRank = redundancyRank;
            FinishInit();
        }

        public override RedundancyRank DspCoreRedundancyRank
        {
            get
            {
                return this.redundancyRank;
            }
        }

        protected override bool ConfigurableHardwareRedundancyShouldBeApplied
        {
            get
            {
                // Secondary/Backup Madi ports must not configure their hardware port or host when redundancy settings
                // change on the corresponding main/primary port.
                // This protects the session from dropping when intending to clear/remove redundancy from an active
                // backup port.
                return false;
            }
        }

        // Secondary Madi port should not attempt to configure hardware.
        // As long as their parent Madi port (primary) is configurating.
        public override void ConfigureRedundancy(RedundancyScheme redundancyScheme, bool isReadOnly = false, bool? enable = default(bool?))
        {
            // Always configures as Backup, whatever rank was given at construction.
            ConfigureRedundancy(redundancyScheme, RedundancyRank.Backup, isReadOnly, enable);
        }
    }
}
