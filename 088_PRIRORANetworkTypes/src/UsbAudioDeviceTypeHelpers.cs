/*
 * Converts a UsbAudioDeviceMeterType to short by a direct enum cast.
 */
namespace PRIRORA.NetworkTypes
{
    public static class UsbAudioDeviceTypeHelpers
    {
        public static short ToShort(this UsbAudioDeviceMeterType UsbAudioDeviceMeterType) => (short)UsbAudioDeviceMeterType;
    }
}
