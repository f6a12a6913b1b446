/*
 * Exports one shared DeviceConfigReapplier for the bridge. It is built from the injected streaming
 * node builder and the DeviceDriverLookup singleton.
 */
using System.ComponentModel.Composition;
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
