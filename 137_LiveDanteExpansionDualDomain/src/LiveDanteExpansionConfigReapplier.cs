/*
 * Binds the base DeviceConfigReapplier to the LDE configuration provider. It is exported both as
 * an init component and under its own type, which lets DualDomainRoutesRemaker import it for
 * AppliedConfiguration.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof( ILiveDanteExpansionInitComponent ) )]
    [Export]
    [PartCreationPolicy( CreationPolicy.Shared )]
    class LiveDanteExpansionConfigReapplier : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        LiveDanteExpansionConfigReapplier( DeviceConfigurationProvider configurationProvider ) : base( configurationProvider ) { }
    }
}
