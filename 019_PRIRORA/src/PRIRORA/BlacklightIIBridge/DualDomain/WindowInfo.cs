using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// Reports the maximum number of TDM channels this Blacklight II Bridge supports.
    /// </summary>
    internal sealed class WindowInfo : MaxAccessibleTdmChannelCountReporter
    {
        internal WindowInfo(int deviceIndex, IProvidesBlacklightBridgeMadiResources madiResources)
            : base(deviceIndex, madiResources)
        {
            // Called here so the count is set as soon as the object is constructed.
            RefreshMaximumAccessibleTdmChannels();
        }

        /// <summary>
        /// Fixed capacity of 256 channels; madiResources and the device index do not affect the
        /// reported count.
        /// </summary>
        protected override void RefreshMaximumAccessibleTdmChannels()
        {
            MaximumAccessibleTdmChannels = 256;
        }
    }
}
