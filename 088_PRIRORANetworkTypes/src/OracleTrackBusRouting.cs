/*
 * Defines four routing targets by declaration order, from LargeFader = 0 to StereoReturn = 3.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OracleTrackBusRouting
    {
        LargeFader,
        SmallFader,
        EFX,
        StereoReturn
    }
}
