using System;

using PRIRORA.BulkIO.GenericControl;
using PRIRORA.DanteBulkIO;


namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    /// <summary>
    /// Reports the maximum number of TDM BulkIO channels accessible to BlacklightIIBridge devices.
    /// </summary>
    internal sealed class BridgeTdmChannelCountReporter
        : MaxAccessibleTdmChannelCountReporter
    {
        /// <summary>
        /// Refreshes in the constructor so the maximum is set as soon as the reporter exists.
        /// </summary>
        internal BridgeTdmChannelCountReporter (Int32 deviceIndex, IProvidesBlacklightBridgeMadiResources madiResources)
            : base (deviceIndex, madiResources) => RefreshMaximumAccessibleTdmChannels ();


        /// <summary>
        /// Always 256, whatever the device index or resources passed in.
        /// </summary>
        protected override void RefreshMaximumAccessibleTdmChannels ()
            => MaximumAccessibleTdmChannels = 256;
    }
}
