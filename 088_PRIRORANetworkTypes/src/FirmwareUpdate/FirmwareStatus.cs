/*
 * Firmware status codes stored as ushort, where zero means unknown error and 1 means okay.
 */
namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    public enum FirmwareStatus : ushort
    {
        UNKNOWN_ERROR = 0x0,
        OKAY = 0x1,
        BAD_CHECKSUM = 0x2,
        ABANDON_FIRMWARE_UPDATE = 0x3,
        UPDATED_SUCCESSFULLY = 0x4,
        UPDATE_NOT_COMPLETED = 0x5
    }
}
