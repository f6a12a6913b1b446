/*
 * Channel-count reporter for a Blacklight bridge. It ignores the resources provider when computing
 * its count and fixes the maximum accessible TDM channels at 256.
 */
namespace PRIRORA.DanteBulkIO
{
    public sealed class BlacklightBridgeMaximumAccessibleTdmChannelCountReporter : MaxAccessibleTdmChannelCountReporter
    {
        public BlacklightBridgeMaximumAccessibleTdmChannelCountReporter(int index, PRIRORA.BulkIO.GenericControl.IProvidesBlacklightBridgeMadiResources madiResourcesProvider)
            : base(index, madiResourcesProvider)
        {
            // Runs the override during construction so the count is already set when the
            // constructor returns.
            this.RefreshMaximumAccessibleTdmChannels();
        }

        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            this.MaximumAccessibleTdmChannels = 256;
        }
    }
}
