/*
 * Meter sensitivity options; Unknown (0) is the default, and each Description holds the dB label.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes.Enums.Displays
{
    public enum MeterScale
    {
        [Description("Unknown")]
        Unknown,

        [Description("-42dB")]
        LiveSignalMinus42Sensitivity,

        [Description("-60dB")]
        LiveSignalMinus60Sensitivity
    }
}
