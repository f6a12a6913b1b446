/*
 * Firmware kinds as ushort codes; NONE is zero and two card types follow.
 */
namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    public enum FirmwareType : ushort
    {
        NONE = 0x00,
        A206 = 0x1,
        A202_MAIN = 0x2,
    }
}
