/*
 * Defines two enums: a detector mode, Peak = 0 or Rms = 1, and a time constant from Slowest = 0 to
 * Fastest = 4, each member with a Description label.
 */
using System.ComponentModel;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum PrimarySourceExpanderDetectorMode
    {
        [Description("Peak")]
        Peak,

        [Description("RMS")]
        Rms
    }

    public enum PrimarySourceExpanderTimeConstant
    {
        [Description("Slowest")]
        Slowest,
        [Description("Slow")]
        Slow,
        [Description("Medium")]
        Medium,
        [Description("Fast")]
        Fast,
        [Description("Fastest")]
        Fastest
    }
}
