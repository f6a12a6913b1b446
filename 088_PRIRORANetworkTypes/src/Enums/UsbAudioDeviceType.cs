/*
 * USB audio device types with display names; Unknown is 0 and the default.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum UsbAudioDeviceType
    {
        Unknown,

        [System.ComponentModel.Description("PRIRORA 12")]
        Prirora12,

        [System.ComponentModel.Description("PRIRORA 18")]
        Prirora18,
    }
}
