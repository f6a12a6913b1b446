/*
 * Shared, exported DeviceConfigReapplier that passes the imported streaming node builder and the
 * DeviceDriverLookup singleton to its base. The configuration handler calls its
 * ApplyConfigurationToDevice after each configuration change.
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
    internal class LiveDanteExpansionDualDomainDeviceConfigReapplier :
        DeviceConfigReapplier,
        ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        private LiveDanteExpansionDualDomainDeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder) : base(streamingNodeBuilder,
            DeviceDriverLookup.Instance)
        {
        }
    }
}
