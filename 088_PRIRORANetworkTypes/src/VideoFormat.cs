/*
 * Video formats with display labels; the DF members carry the fractional rates, so Prog720_30DF
 * shows as 720p/29.97. Numbering starts at 1, so PAL24DF is 1 and the default 0 is not a member;
 * each later value is one higher, in declaration order.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum VideoFormat
    {
        [Description("PAL23.98")]
        PAL24DF = 1,
        [Description("PAL24")]
        PAL24,
        [Description("PAL25")]
        PAL25,
        [Description("NTSC")]
        NTSC30DF,
        [Description("720p/23.98")]
        Prog720_24DF,
        [Description("720p/24")]
        Prog720_24,
        [Description("720p/25")]
        Prog720_25,
        [Description("720p/29.97")]
        Prog720_30DF,
        [Description("720p/30")]
        Prog720_30,
        [Description("1080p/23.98")]
        Prog1080_24DF,
        [Description("1080p/24")]
        Prog1080_24,
        [Description("1080p/25")]
        Prog1080_25,

        /// <summary>
        /// Values 13 onward, from PAL50 at 13 to Prog1080_60 at 22, come after the earlier rows, so
        /// 1080p/29.97 is 15 while 720p/29.97 is 8.
        /// </summary>
        [Description("PAL50")]
        PAL50,
        [Description("NTSC59.94")]
        NTSC60DF,
        [Description("1080p/29.97")]
        Prog1080_30DF,
        [Description("1080p/30")]
        Prog1080_30,

        [Description("720p/50")]
        Prog720_50,
        [Description("720p/59.94")]
        Prog720_60DF,
        [Description("720p/60")]
        Prog720_60,

        [Description("1080p/50")]
        Prog1080_50,
        [Description("1080p/59.94")]
        Prog1080_60DF,
        [Description("1080p/60")]
        Prog1080_60
    }
}
