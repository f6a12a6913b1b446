/*
 * Shared, exported DeviceConfigReapplier for the LDE device, built from the imported
 * StreamingNodeBuilder and the DeviceDriverLookup singleton; LdeConfigurationHandler calls it
 * after each configuration commit.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class LdeDeviceConfigReapplier : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LdeDeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder)
            : base(streamingNodeBuilder, DeviceDriverLookup.Instance)
        {
        }
    }
}
