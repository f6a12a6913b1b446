/*
 * Reports a fixed maximum of 256 accessible TDM channels for a bridge device.
 */
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace BlacklightIIBridge.DualDomain
{
    internal sealed class BlacklightBridgeTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        internal BlacklightBridgeTdmChannelCountReporter(int deviceIndex, IProvidesBlacklightBridgeMadiResources madiResources)
            : base(deviceIndex, madiResources)
        {
            // Calling the override here sets the value as soon as the reporter is created.
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = 256;
        }
    }
}
