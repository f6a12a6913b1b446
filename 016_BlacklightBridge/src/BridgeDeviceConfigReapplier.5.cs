/*
 * Registers one shared instance of the bridge's device config reapplier with MEF. All of its
 * behaviour comes from the DeviceConfigReapplier base, which receives the imported streaming node
 * builder and the single DeviceDriverLookup instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class BridgeDeviceConfigReapplier : DeviceConfigReapplier
    {
        [ImportingConstructor]
        public BridgeDeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder)
            : base(streamingNodeBuilder, DeviceDriverLookup.Instance)
        {
        }
    }
}
