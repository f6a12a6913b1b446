using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Updates the Dante driver to match Bridge configuration.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    class BridgeDeviceConfigReapplier : DeviceConfigReapplier
    {
        /// <summary> Initialises a new instance of the <see cref="BridgeDeviceConfigReapplier"/> class. </summary>
        [ImportingConstructor]
        public BridgeDeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder) : base(streamingNodeBuilder, DeviceDriverLookup.Instance)
        {
        }
    }
}
