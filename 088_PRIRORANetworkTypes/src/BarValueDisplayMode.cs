using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Drive surface bar value display modes
    /// </summary>
    public enum BarValueDisplayMode
    {
        /// <summary>
        /// Off is 0 and is the default of an unset mode.
        /// </summary>
        Off,
        SingleDot,
        CrossfadeDot,
        BarFromCentre,
        BarFromLeft,
        BarFromRight,
        SpreadFromCentre,
        InvertibleSpreadFromCentre,
        Bitfield,
        TestMode,
    }
}
