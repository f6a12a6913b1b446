namespace Blacklight.Bridge
{
    using System.ComponentModel.Composition;
    using PRIRORA.Blacklight.Bridge.Config;
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.DualDomainRouting;

    /// <summary>
    /// Automatically disconnects dual domain device IO of the configured bridge devices.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DirectoryEditor : DualDomainDeviceIoAutoDisconnector, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Exported as an init component, so it is constructed with the other bridge parts; the
        /// detector supplies which devices count as configured bridges.
        /// </summary>
        [ImportingConstructor]
        public DirectoryEditor(ConfiguredBridgeDeviceDetector outputCollection)
            : base(outputCollection)
        {
        }
    }
}
