/*
 * Defines two display modes by declaration order: Absolute = 0 and Relative = 1.
 */
namespace PRIRORA.NetworkTypes
{
    public enum LoudnessDisplayMode
    {
        Absolute,
        Relative
    }
}
