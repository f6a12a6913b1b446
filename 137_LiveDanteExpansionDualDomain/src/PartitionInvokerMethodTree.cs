/*
 * Sets the maximum accessible TDM channel count to the MADI connection channel count at the
 * limiting sample rate. This happens once during construction and again on each call of the
 * overridden refresh.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace LiveDanteExpansion.DualDomain
{
    sealed class PartitionInvokerMethodTree : MaxAccessibleTdmChannelCountReporter
    {
        internal PartitionInvokerMethodTree()
            : base( 0, DanteExpansionMadiResourcesBuilder.Instance() )
        {
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = GetLimitingSampleRate().MadiConnectionChannelCount();
        }
    }
}
