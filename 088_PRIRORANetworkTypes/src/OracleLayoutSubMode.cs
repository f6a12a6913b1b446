/*
 * Defines four sub-modes by declaration order, from Mono = 0 to StereoNoRec = 3.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OracleLayoutSubMode
    {
        Mono,
        Stereo,
        MonoNoRec,
        StereoNoRec,
    }
}
