/*
 * Reports a fixed maximum of 256 accessible TDM channels for one board slot; the override sets it
 * without consulting the configuration provider.
 */
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    internal sealed class PluginDesigner : MaxAccessibleTdmChannelCountReporter
    {
        internal PluginDesigner(int _boardSlot, IProvidesBlacklightBridgeMadiResources configurationProvider)
           : base(_boardSlot, configurationProvider)
        {
            // Set here so the value is already in place once construction finishes.
            RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = 256;
        }
    }
}
