/*
 * Reports a fixed maximum of 256 accessible TDM channels for a port; the override never reads the
 * MADI resources handed to the base.
 */
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace BlacklightIIBridge.DualDomain
{
    internal sealed class BlacklightBridgeMaxAccessibleTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        internal BlacklightBridgeMaxAccessibleTdmChannelCountReporter(int portNumber, IProvidesBlacklightBridgeMadiResources madiResources)
                : base(portNumber, madiResources)
        {
            // Calling the override here sets the value as soon as base construction ends, and the
            // override reads no instance state.
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = 256;
        }
    }
}
