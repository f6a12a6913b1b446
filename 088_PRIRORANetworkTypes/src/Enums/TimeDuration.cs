/*
 * Hold durations from 0 to 5 s with menu header labels; each value is an index from 0 to 4, not a
 * number of seconds, so OneSecond is 2.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum TimeDuration
    {
        [MenuItemHeader("Hold: 0s")]
        ZeroSeconds,
        [MenuItemHeader("Hold: 0.5s")]
        HalfSecond,
        [MenuItemHeader("Hold: 1s")]
        OneSecond,
        [MenuItemHeader("Hold: 3s")]
        ThreeSeconds,
        [MenuItemHeader("Hold: 5s")]
        FiveSeconds
    }
}
