using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Reports the maximum accessible TDM channel count for the limiting sample rate,
    /// using <see cref="DanteExpansionMadiResourcesBuilder"/>.
    /// </summary>
    internal sealed class LdeMaxAccessibleTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        /// <summary>
        /// There is no DAQ interface (NotSet). The value is computed at once, so
        /// MaximumAccessibleTdmChannels is valid right after construction.
        /// </summary>
        internal LdeMaxAccessibleTdmChannelCountReporter()
            : base(DaqIf.NotSet, DanteExpansionMadiResourcesBuilder.Instance())
        {
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            // The channel count is taken from the MADI connection capacity at the limiting sample
            // rate.
            MaximumAccessibleTdmChannels = GetLimitingSampleRate().MadiConnectionChannelCount();
        }
    }
}
