using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Determines the maximum number of tdm channels that this device can exchange
    /// over its MADI connection.
    /// </summary>
    internal sealed class LdeMaxAccessibleTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        /// <summary>
        /// The base gets 0 and the MADI resource builder. Refreshing at once means the maximum is
        /// set before the first read rather than left at that initial value.
        /// </summary>
        internal LdeMaxAccessibleTdmChannelCountReporter()
            : base(0, DanteExpansionMadiResourcesBuilder.Instance())
        {
            RefreshMaximumAccessibleTdmChannels();
        }

        /// <summary>
        /// The limit is the MADI channel count at the limiting sample rate.
        /// </summary>
        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = GetLimitingSampleRate().MadiConnectionChannelCount();
        }
    }
}
