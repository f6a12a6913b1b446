/*
 * Lists eleven ratios with the same text in MenuItemHeader and Description. Values follow list
 * order, not ratio size: the positive ratios 1.3:1 to 20:1 take 0 to 7, and the negative ratios
 * take 8 to 10.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BusCompressorRatio
    {
        [MenuItemHeader("1.3:1")]
        [Description("1.3:1")]
        OnePointThreeToOne,
        [MenuItemHeader("1.5:1")]
        [Description("1.5:1")]
        OnePointFiveToOne,
        [MenuItemHeader("2:1")]
        [Description("2:1")]
        TwoToOne,
        [MenuItemHeader("3:1")]
        [Description("3:1")]
        ThreeToOne,
        [MenuItemHeader("4:1")]
        [Description("4:1")]
        FourToOne,
        [MenuItemHeader("5:1")]
        [Description("5:1")]
        FiveToOne,
        [MenuItemHeader("10:1")]
        [Description("10:1")]
        TenToOne,
        [MenuItemHeader("20:1")]
        [Description("20:1")]
        TwentyToOne,
        /// <summary>
        /// NegativeTwoPointFiveToOne is 8, and the negative ratios run from -2.5:1 toward -0.5:1.
        /// </summary>
        [MenuItemHeader("-2.5:1")]
        [Description("-2.5:1")]
        NegativeTwoPointFiveToOne,
        [MenuItemHeader("-1.5:1")]
        [Description("-1.5:1")]
        NegativeOnePointFiveToOne,
        [MenuItemHeader("-0.5:1")]
        [Description("-0.5:1")]
        NegativeZeroPointFiveToOne
    }
}
