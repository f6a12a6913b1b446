/*
 * Input mode values, Mic as 0 and Line as 1, carried by ParameterId.AnalogueInputMode.
 */
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.WelveZo
{
    [OriginalFeature]
    public enum AnalogueInputMode
    {
        Mic = 0,
        Line = 1,
    }
}
