/*
 * Shared MEF export that gives the base device-configuration reapplier the imported streaming node
 * builder and the process-wide DeviceDriverLookup instance. It adds no behaviour of its own.
 */
using System.ComponentModel.Composition;

using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;


namespace Blacklight.Bridge
{
	[PartCreationPolicy(CreationPolicy.Shared), Export]
	internal class BridgeDeviceConfigReapplier : DeviceConfigReapplier
	{
        [ImportingConstructor]
        public BridgeDeviceConfigReapplier(StreamingNodeBuilder nodeBuilder)
            : base(nodeBuilder, DeviceDriverLookup.Instance)
        {
        }
    }
}
