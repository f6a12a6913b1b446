/*
 * Byte-sized packet type codes from 0x00 to 0x04, with UNKNOWN as zero.
 */
namespace PRIRORA.NetworkTypes.Oracle.FirmwareUpdate
{
    public enum MessagePacketTypeCodes : byte
    {
        UNKNOWN = 0x00,
        START = 0x01,
        RUNNING = 0x02,
        END = 0x03,
        ERROR = 0x04
    }
}
