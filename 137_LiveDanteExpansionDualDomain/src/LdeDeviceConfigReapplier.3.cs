/*
 * A shared DeviceConfigReapplier bound to the imported StreamingNodeBuilder and the
 * DeviceDriverLookup singleton. It is exported by its own type, which lets the configuration
 * handler import it directly.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;

namespace LiveDanteExpansion.DualDomain
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class LdeDeviceConfigReapplier : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        LdeDeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder)
            : base(streamingNodeBuilder, DeviceDriverLookup.Instance)
        {
        }
    }
}
