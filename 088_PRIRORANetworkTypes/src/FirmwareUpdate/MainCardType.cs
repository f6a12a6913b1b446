/*
 * Main card kinds as ushort codes from 0x0 to 0x6, reported per rack slot.
 */
namespace PRIRORA.NetworkTypes.FirmwareUpdate
{
    public enum MainCardType : ushort
    {
        // No card in slot
        NO_CARD = 0x0,
        A206 = 0x1,
        A202_CHANNEL_STRIP = 0x2,
        A212_STEREO_RETURN = 0x3,
        A209_TRACK_AND_AUX_BUSSES = 0x4,
        A215_MIX_BUSSES = 0x5,
        A214_MONITOR_CONTROL = 0x6
    }
}
