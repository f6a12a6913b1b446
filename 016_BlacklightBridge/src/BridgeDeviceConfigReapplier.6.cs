/*
 * Exports one shared configuration reapplier for the bridge; the base reapplier gets the imported
 * streaming node builder together with the global device driver lookup instance.
 */
using System.ComponentModel.Composition;

using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    [Export]
    [PartCreationPolicy( CreationPolicy.Shared )]
    internal class BridgeDeviceConfigReapplier : DeviceConfigReapplier
    {
        [ImportingConstructor]
        public BridgeDeviceConfigReapplier( StreamingNodeBuilder builder )
            : base( builder, DeviceDriverLookup.Instance ) { }
    }
}
