/*
 * Panner downmix choice: system default is 0 and alternate is 1.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum PannerDownmix
    {
        SystemDefault = 0,
        Alternate = 1
    }
}
