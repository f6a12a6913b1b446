/*
 * Supplies the shared DeviceConfigReapplier for this device, built from the imported
 * StreamingNodeBuilder and DeviceDriverLookup.Instance. It is exported only under its own type,
 * and LdeDualDomainConfigurationHandler imports it that way to reapply each new configuration to
 * the Dante driver.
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
