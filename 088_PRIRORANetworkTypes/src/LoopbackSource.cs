/*
 * Defines loopback sources numbered implicitly from Unknown = 0 to MonitorBus = 9; the same ten
 * names open OutputSource in the same order.
 */
namespace PRIRORA.NetworkTypes
{
    public enum LoopbackSource
    {
        Unknown,
        Off,
        Playback_1_2,
        Playback_3_4,
        Playback_5_6,
        Playback_7_8,
        HeadPhoneA,
        HeadPhoneB,
        Line_3_4,
        MonitorBus
    }
}
