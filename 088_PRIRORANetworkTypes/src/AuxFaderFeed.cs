using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Where AuxFader output is picked off Large Fader
    /// </summary>
    public enum AuxFaderFeed
    {
        /// <summary>
        /// Values are explicit. Large Fader pick-offs are 0 and 1, Small Fader pick-offs are 2 and
        /// 3.
        /// </summary>
        LargeFaderPreFader  = 0,
        LargeFaderPostFader = 1,
        SmallFaderPreFader  = 2,
        SmallFaderPosFader  = 3,
    }
}
