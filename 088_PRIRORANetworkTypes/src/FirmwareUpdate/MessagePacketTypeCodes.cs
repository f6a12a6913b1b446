/*
 * Byte-sized packet type codes: zero is unknown, then start, running, end and error.
 */
namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    public enum MessagePacketTypeCodes : byte
    {
        UNKNOWN = 0x0,
        START = 0x1,
        RUNNING = 0x2,
        END = 0x3,
        ERROR = 0x4
    }
}
