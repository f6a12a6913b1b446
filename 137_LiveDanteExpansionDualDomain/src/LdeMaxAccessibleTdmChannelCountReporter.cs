/*
 * Reports how many TDM channels the MADI link can carry, worked out from the limiting sample rate.
 */
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    internal sealed class LdeMaxAccessibleTdmChannelCountReporter 
        : MaxAccessibleTdmChannelCountReporter
    {
        internal LdeMaxAccessibleTdmChannelCountReporter()
            :base(0, DanteExpansionMadiResourcesBuilder.Instance())
        {
            // The override is called once during construction, so MaximumAccessibleTdmChannels
            // holds a computed value as soon as the object exists.
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = GetLimitingSampleRate().MadiConnectionChannelCount();
        }
    }
}
