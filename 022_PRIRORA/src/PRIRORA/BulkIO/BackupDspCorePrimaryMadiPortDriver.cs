using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.BulkIO
{
    // Written from its callers (Blacklight's MADI port driver factory): the primary MADI port
    // driver of a port on the backup DSP core. It is built from the port's connector alone; the
    // main core's driver owns the port's net domains and hosts its devices.
    public sealed class BackupDspCorePrimaryMadiPortDriver : PrimaryMadiPortDriver
    {
        public BackupDspCorePrimaryMadiPortDriver(MadiConnector madiConnector) : base(madiConnector)
        {
            FinishInit();
        }

        public sealed override RedundancyRank DspCoreRedundancyRank
        {
            get
            {
                return RedundancyRank.Backup;
            }
        }
    }
}
