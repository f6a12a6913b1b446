/*
 * Reports a fixed ceiling of 256 accessible TDM channels for a port. The constructor calls the
 * refresh once so the value is set as soon as the object exists, and any later refresh writes the
 * same number.
 */
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.DanteBulkIO;
using PRIRORA.BulkIO.GenericControl;

namespace BlacklightIIBridge.DualDomain
{
    internal sealed class BlacklightBridgeMaxAccessibleTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        internal BlacklightBridgeMaxAccessibleTdmChannelCountReporter(int portNumber, IProvidesBlacklightBridgeMadiResources resources)
            : base(portNumber, resources)
        {
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = 256;
        }
    }
}
