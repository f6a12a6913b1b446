/*
 * Registers with MEF one shared bridge init component whose behaviour lies wholly in the
 * auto-disconnector base class; the constructor only passes on the detected bridge configuration.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class DirectoryStream : DualDomainDeviceIOAutoDisconnector, IBlacklightBridgeInitComponent
    {
        [ImportingConstructor]
        public DirectoryStream(ConfiguredBlacklightBridgeDetector config) : base(config)
        {
        }
    }
}
