using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Allows configurations to be reapplied to devices as and when required to 
    /// affect any changes to the device.
    /// e.g. if no device is connected when the device configuration changes then the configuration is reapplied
    /// after the device is connected to affect any changes to the device
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class LdeDeviceConfigReapplier : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// The driver lookup is always the shared DeviceDriverLookup instance; only the node
        /// builder comes from composition.
        /// </summary>
        [ImportingConstructor]
        private LdeDeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder)
            : base(streamingNodeBuilder, DeviceDriverLookup.Instance)
        {
        }
    }
}
