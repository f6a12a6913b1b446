/*
 * Enumerates the software and firmware components as plain named values, including separate
 * numbered card entries for main and backup DSPs and for external and internal cards.
 */
namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// No member sets a value, so each one takes its position from zero (WindowsEmbedded = 0,
    /// ControlSoftware = 1, InternalA = 4), and inserting or reordering members shifts every later
    /// value.
    /// </summary>
    public enum VersionedComponent
    {
        WindowsEmbedded,

        ControlSoftware,

        MainDspSoftware,

        MainDsp020CardFirmware,

        InternalA,

        InternalB,

        External051Card1Firmware,

        External051Card2Firmware,

        External051Card3Firmware,

        External051Card4Firmware,

        RemoteIO,

        SyncCardFirmware,

        TileFirmware,

        Internal051Card1Firmware,

        Internal051Card2Firmware,

        BackupDspSoftware,

        BackupDsp020CardFirmware,

        KvmCardFirmware,

        /// <summary>
        /// Card families are not contiguous, because the 120-card entries sit after KvmCardFirmware
        /// and not beside the 020-card ones, so no single value range covers a family.
        /// </summary>
        MainDsp120CardFirmware,

        BackupDsp120CardFirmware,

        External151Card1Firmware,

        External151Card2Firmware,

        External151Card3Firmware,

        External151Card4Firmware,

        External151Card5Firmware,

        External151Card6Firmware,

        MeterBridgeSoftware,

        MainDspD124Card1Firmware,

        MainDspD124Card2Firmware,

        MainDspD124Card3Firmware,

        MainDspD124Card4Firmware,

        MainDspD124Card5Firmware,

        MainDspD124Card6Firmware,

        BackupDspD124Card1Firmware,

        BackupDspD124Card2Firmware,

        BackupDspD124Card3Firmware,

        BackupDspD124Card4Firmware,

        BackupDspD124Card5Firmware,

        BackupDspD124Card6Firmware,

        SyncCardCoreFirmware,

        MainDspBrooklynSoftware,

        BackupDspBrooklynSoftware,
    }
}
