/*
 * Reports the maximum accessible TDM channels as the MADI connection channel count at the limiting
 * sample rate. The value is set once in the constructor and recomputed by the overridden refresh
 * method.
 */
using PRIRORA.BulkIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.BulkIO.GenericControl;

namespace LiveDanteExpansion.DualDomain
{
    sealed class LdeMaxAccessibleTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        internal LdeMaxAccessibleTdmChannelCountReporter()
            : base(0, DanteExpansionMadiResourcesBuilder.Instance())
        {
            // Called here so the value is set as soon as the instance exists.
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = GetLimitingSampleRate().MadiConnectionChannelCount();
        }
    }
}
