/*
 * Defines two dry/wet enums; for Crossfade and SoloWet the menu header text differs from
 * Description.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum BusCompressorDryWetMode
    {
        [MenuItemHeader("Balance")]
        [Description("Crossfade")]
        Crossfade,
        [MenuItemHeader("Parallel")]
        [Description("Parallel")]
        Parallel,
        [MenuItemHeader("All Wet")]
        [Description("Solo Wet")]
        SoloWet
    }

    /// <summary>
    /// Holds only the first two modes, with the same values 0 and 1.
    /// </summary>
    public enum BusCompressorDryWetBlockMode
    {
        Crossfade,
        Parallel
    }
}
