/*
 * Two enums for dynamics processing. The filter types start at Unknown = -1, so Lp12 is 0 and the
 * rest count up from there. The second enum lists four compressor sidechain modes.
 */
namespace PRIRORA.AudioEngineLib
{
    public enum DynamicsDspFilterType
    {
        Unknown = -1,
        Lp12,
        Lp18,
        Lp24,
        Hp12,
        Hp18,
        Hp24,
        Bp,
        Bs,
        LpLr2,
        HpLr2,
        LpBw3,
        HpBw3,
        LpLr4,
        HpLr4,
        BpCmpltry,
        BsCmpltry
    }

    /// <summary>
    /// Type of dynamics compressor sidechain
    /// </summary>
    public enum DynamicsCompSidechainType
    {
        FeedForwardRms,
        FeedForwardPeak,
        FeedForwardTruePeak,
        FeedBackPeak
    }
}
