using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// A processing block which:
    /// <list type="number">
    /// <item>Has no backing parameter storage</item>
    /// <item>Locks the format of an odd/even pair of paths to stereo.</item>
    /// </list>
    /// </summary>
    public class LockedStereoOddEvenPairPathFormatProcessingBlock : OddEvenPairPathFormatProcessingBlock
    {
        public LockedStereoOddEvenPairPathFormatProcessingBlock(AssignerRegularity regularity, int regular) : base(regularity, regular)
        {
        }

        /// <summary>
        /// This is always stereo, whatever is stored, so the pair cannot be switched to mono.
        /// </summary>
        public override Format GetRequiredFormat()
        {
            return StandardFormats.StereoFormat;
        }
    }
}
