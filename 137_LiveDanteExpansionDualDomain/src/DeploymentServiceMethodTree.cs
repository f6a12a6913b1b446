/*
 * A shared init component that takes all its behavior from DualDomainDeviceIoAutoDisconnector,
 * with composition supplying the configured Live Dante Expansion detector. The class adds no logic
 * of its own.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using System.ComponentModel.Composition;

namespace LiveDanteExpansion.DualDomain
{
    [Export( typeof( ILiveDanteExpansionInitComponent ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class DeploymentServiceMethodTree : DualDomainDeviceIoAutoDisconnector, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        DeploymentServiceMethodTree( ConfiguredLiveDanteExpansionDetector detector )
            : base( detector )
        {
        }
    }
}
