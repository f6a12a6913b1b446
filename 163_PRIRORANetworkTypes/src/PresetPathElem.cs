/*
 * Enumerates preset path elements, from None through named sections to WholePath, the last.
 */
namespace PRIRORA.NetworkTypes
{
    public enum PresetPathElem
    {
        None, Fader, Equaliser, EqualiserBands, EqualiserFilters, Dynamics, Compressor, Gate, DelayTime, DelayFilter, Flow, Panner, Input, MuteGroupVca, Inserts,
        WholePath
    }
}
