/*
 * Firmware status codes stored as ushort, with explicit values 0x00 to 0x05; UnknownError is the
 * zero value.
 */
namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate
{
    public enum FirmwareStatus : ushort
    {
        UnknownError = 0x00,
        Okay = 0x01,
        BadChecksum = 0x02,
        AbandonFirmwareUpdate = 0x03,
        FirmwareSentSuccessfully = 0x04,
        UpdateNotCompleted = 0x05
    }
}
