/*
 * Crossfade style: switch at a point, or fade by percentage.
 */
namespace PRIRORA.GenericFunctionLib
{
    public enum TransitionStyle
    {
        SwitchAt,
        PercentageFade
    }
}
