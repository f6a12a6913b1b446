/*
 * Lists eleven attack times from 0.1 ms to 40 ms, with values 0 to 10 in rising time order. Each
 * member carries the same text in MenuItemHeader and Description, so a label change needs both
 * attributes edited to stay in step. The value is an index into this list, not a time:
 * TenMilliseconds is 6.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BusCompressorAttackTime
    {
        [MenuItemHeader("0.1ms")]
        [Description("0.1ms")]
        ZeroPointOneMilliseconds,
        [MenuItemHeader("0.3ms")]
        [Description("0.3ms")]
        ZeroPointThreeMilliseconds,
        [MenuItemHeader("0.6ms")]
        [Description("0.6ms")]
        ZeroPointSixMilliseconds,
        [MenuItemHeader("1ms")]
        [Description("1ms")]
        OneMillisecond,
        [MenuItemHeader("3ms")]
        [Description("3ms")]
        ThreeMilliseconds,
        [MenuItemHeader("6ms")]
        [Description("6ms")]
        SixMilliseconds,
        [MenuItemHeader("10ms")]
        [Description("10ms")]
        TenMilliseconds,
        [MenuItemHeader("15ms")]
        [Description("15ms")]
        FifteenMilliseconds,
        [MenuItemHeader("20ms")]
        [Description("20ms")]
        TwentyMilliseconds,
        [MenuItemHeader("30ms")]
        [Description("30ms")]
        ThirtyMilliseconds,
        [MenuItemHeader("40ms")]
        [Description("40ms")]
        FortyMilliseconds
    }
}
