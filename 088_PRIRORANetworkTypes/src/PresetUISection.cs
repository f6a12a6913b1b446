/*
 * Defines preset UI sections numbered implicitly from None = 0 to VcaGrouping = 20.
 */
using ProtoBuf;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public enum PresetUISection
    {
        None,
        Fader,
        Equaliser,
        EqualiserBands,
        EqualiserFilters,
        Dynamics,
        Compressor,
        Gate,
        DelayTime,
        DelayFilter,
        Flow,
        Panner,
        Input,
        MuteGroupVca,
        Inserts,
        WholePath,
        /// <summary>
        /// Dynamics1 and Dynamics2 sit at 16 and 17, apart from Dynamics at 5, Compressor at 6 and
        /// Gate at 7.
        /// </summary>
        Dynamics1,
        Dynamics2,
        Labels,
        Path,
        VcaGrouping
    }
}
