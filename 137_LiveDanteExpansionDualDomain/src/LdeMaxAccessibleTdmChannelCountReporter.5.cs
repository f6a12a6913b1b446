using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Determines the number of TDM channels that the LiveDanteExpansion may process at the appropriate sample rate.
    /// </summary>
    internal sealed class LdeMaxAccessibleTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        /// <summary>
        /// The initial maximum is 0, then it is refreshed at once from the limiting sample rate.
        /// </summary>
        internal LdeMaxAccessibleTdmChannelCountReporter()
            : base(0, DanteExpansionMadiResourcesBuilder.Instance())
        {
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            // The maximum is the MADI connection channel count at the most limiting sample rate.
            MaximumAccessibleTdmChannels = GetLimitingSampleRate().MadiConnectionChannelCount();
        }
    }
}
