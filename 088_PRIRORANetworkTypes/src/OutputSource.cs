/*
 * Defines output sources numbered implicitly from Unknown = 0, each with a Description label; the
 * first ten names and values match LoopbackSource, from Unknown = 0 to MonitorBus = 9.
 */
using System.ComponentModel;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum OutputSource
    {
        /// <summary>
        /// Only Unknown and Off carry prefixed ProtoEnum names, and the other members have no
        /// ProtoEnum attribute; Off is labelled "None".
        /// </summary>
        [Description("Unknown Output Source"), ProtoEnum(Name = "OutputSource_Unknown")]
        Unknown,

        [Description("None"), ProtoEnum(Name = "OutputSource_Off")]
        Off,

        [Description("Playback 1-2")]
        Playback_1_2,

        [Description("Playback 3-4")]
        Playback_3_4,

        [Description("Playback 5-6")]
        Playback_5_6,

        [Description("Playback 7-8")]
        Playback_7_8,

        [Description("HP A")]
        HeadPhoneA,

        [Description("HP B")]
        HeadPhoneB,

        [Description("Line 3-4")]
        Line_3_4,

        [Description("Monitor Bus")]
        MonitorBus,

        /// <summary>
        /// The playback pairs resume after MonitorBus, so Playback_7_8 is 5 but Playback_9_10 is
        /// 10, running up to Playback_27_28 at 19.
        /// </summary>
        [Description("Playback 9-10")]
        Playback_9_10,

        [Description("Playback 11-12")]
        Playback_11_12,

        [Description("Playback 13-14")]
        Playback_13_14,

        [Description("Playback 15-16")]
        Playback_15_16,

        [Description("Playback 17-18")]
        Playback_17_18,

        [Description("Playback 19-20")]
        Playback_19_20,

        [Description("Playback 21-22")]
        Playback_21_22,

        [Description("Playback 23-24")]
        Playback_23_24,

        [Description("Playback 25-26")]
        Playback_25_26,

        [Description("Playback 27-28")]
        Playback_27_28,

        /// <summary>
        /// Default comes last at 20, so it is not the zero value; a zero-initialised OutputSource
        /// is Unknown.
        /// </summary>
        [Description("Default")]
        Default
    };
}
