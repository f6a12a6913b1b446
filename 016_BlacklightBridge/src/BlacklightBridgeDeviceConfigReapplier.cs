/*
 * Provides the shared MEF-composed device config reapplier; it adds no logic of its own and only
 * passes the injected node builder and the DeviceDriverLookup singleton to the base constructor.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class BlacklightBridgeDeviceConfigReapplier : DeviceConfigReapplier {
        [ImportingConstructor]
        public BlacklightBridgeDeviceConfigReapplier(StreamingNodeBuilder nodeBuilder)
            : base(nodeBuilder, DeviceDriverLookup.Instance) { }
    }
}
