/*
 * Two matrix mixer sizes: Small, which is 0, and Large, which is 1.
 */
namespace PRIRORA.AudioEngineLib
{
    public enum MatrixMixerSize
    {
        Small,
        Large
    }
}
