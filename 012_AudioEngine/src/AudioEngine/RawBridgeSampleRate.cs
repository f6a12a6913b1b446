/*
 * Raw sample rate codes as received from a bridge. The numbers do not follow rate order.
 */
namespace AudioEngine
{
    internal enum RawBridgeSampleRate
    {
        Fs44 = 0,
        Fs768 = 1,
        Fs705_6 = 2,
        Fs176 = 3,
        Fs384 = 4,
        Fs192 = 5,
        Fs88 = 6,
        Fs96 = 7,
        Fs48 = 8,
        Fs352 = 9,
        SlotCard056Count = 15,
    }
}
