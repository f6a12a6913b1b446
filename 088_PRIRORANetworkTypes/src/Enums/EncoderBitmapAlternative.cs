/*
 * Encoder cap bitmap choices; NotSet is 0, so unset fields read as NotSet.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum EncoderBitmapAlternative
    {
        NotSet,
        BlackCap,
        BrownCap,
        NeonCap,
        DarkGrayCap
    }
}
