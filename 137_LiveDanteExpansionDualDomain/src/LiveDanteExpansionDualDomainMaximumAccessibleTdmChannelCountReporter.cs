/*
 * Sets the maximum accessible TDM channel count to the MADI connection channel count at the
 * limiting sample rate, using the expansion MADI resources builder. The constructor computes the
 * value once, immediately after the base is set up.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace LiveDanteExpansion.DualDomain
{
    internal sealed class LiveDanteExpansionDualDomainMaximumAccessibleTdmChannelCountReporter :
        MaxAccessibleTdmChannelCountReporter
    {
        internal LiveDanteExpansionDualDomainMaximumAccessibleTdmChannelCountReporter() :
            base(0,
                DanteExpansionMadiResourcesBuilder.Instance())
        {
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = GetLimitingSampleRate().MadiConnectionChannelCount();
        }
    }
}
