/*
 * Shared MEF part that reuses the generic device configuration reapplier, giving it the imported
 * streaming node builder and the DeviceDriverLookup.Instance singleton; DualDomainMonitor calls it
 * to push dual domain configuration to the Dante driver.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared), Export]
    internal class BridgeDeviceConfigReapplier : DeviceConfigReapplier
    {
        [ImportingConstructor]
        public BridgeDeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder)
           : base(streamingNodeBuilder, DeviceDriverLookup.Instance)
        {
        }
    }
}
