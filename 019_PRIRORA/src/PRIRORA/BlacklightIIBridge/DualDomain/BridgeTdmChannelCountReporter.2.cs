/*
 * Reports a fixed ceiling of 256 accessible TDM channels for a bridge device; the refresh sets it
 * from a constant and does not read the MADI resources it received.
 */
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    sealed class BridgeTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        internal BridgeTdmChannelCountReporter(int deviceIndex,
                                         IProvidesBlacklightBridgeMadiResources madiResources)
            : base(deviceIndex, madiResources)
        {
            // Runs after the base constructor, so the value is already 256 once construction
            // returns.
            RefreshMaximumAccessibleTdmChannels();
        }


        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = maxAudioMapping;
        }


        const ushort maxAudioMapping = 256;
    }
}
