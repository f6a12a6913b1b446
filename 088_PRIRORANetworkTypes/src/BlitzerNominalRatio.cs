/*
 * Lists nominal ratios with Description as the ratio text. One is 0 and the rest count up, so
 * Twenty is 8, and Blitz, which has no numeric ratio, is 9.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{

    public enum BlitzerNominalRatio
    {
        [Description("1:1")]
        One = 0 ,
        [Description("1.5:1")]
        OneFive ,
        [Description("2:1")]
        Two ,
        [Description("3:1")]
        Three ,
        [Description("4:1")]
        Four ,
        [Description("6:1")]
        Six ,
        [Description("8:1")]
        Eight ,
        [Description("10:1")]
        Ten ,
        [Description("20:1")]
        Twenty,
        [Description("BLITZ!")]
        Blitz
    }

}
