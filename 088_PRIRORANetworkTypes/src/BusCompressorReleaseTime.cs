/*
 * Lists nine fixed release times from 50 ms to 1200 ms, then two automatic modes, each with
 * matching MenuItemHeader and Description text. Values are positions, not times: FiftyMilliseconds
 * is 0 and OneThousandTwoHundredMilliseconds is 8.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BusCompressorReleaseTime
    {
        [MenuItemHeader("50ms")]
        [Description("50ms")]
        FiftyMilliseconds,
        [MenuItemHeader("100ms")]
        [Description("100ms")]
        OneHundredMilliseconds,
        [MenuItemHeader("150ms")]
        [Description("150ms")]
        OneHundredAndFiftyMilliseconds,
        [MenuItemHeader("200ms")]
        [Description("200ms")]
        TwoHundredMilliseconds,
        [MenuItemHeader("300ms")]
        [Description("300ms")]
        ThreeHundredMilliseconds,
        [MenuItemHeader("400ms")]
        [Description("400ms")]
        FourHundredMilliseconds,
        [MenuItemHeader("600ms")]
        [Description("600ms")]
        SixHundredMilliseconds,
        [MenuItemHeader("800ms")]
        [Description("800ms")]
        EightHundredMilliseconds,
        [MenuItemHeader("1200ms")]
        [Description("1200ms")]
        OneThousandTwoHundredMilliseconds,
        /// <summary>
        /// Auto is 9 and AutoTwo is 10, after the fixed times, so a new fixed time placed before
        /// them would renumber both.
        /// </summary>
        [MenuItemHeader("Auto")]
        [Description("Auto")]
        Auto,
        [MenuItemHeader("Auto 2")]
        [Description("Auto 2")]
        AutoTwo
    }
}
