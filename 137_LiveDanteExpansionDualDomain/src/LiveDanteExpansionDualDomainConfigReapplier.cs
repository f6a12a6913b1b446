/*
 * Exports one shared reapplier that hands the dual-domain configuration provider to
 * DeviceConfigReapplier, where all behaviour lives. It is also exported under its own type so the
 * routes remaker can import it and subscribe to AppliedConfiguration.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.DualDomainRouting;

namespace LiveDanteExpansion.DualDomain;

[Export(typeof(ILiveDanteExpansionInitComponent))]
[PartCreationPolicy(CreationPolicy.Shared)]
[Export]
internal class LiveDanteExpansionDualDomainConfigReapplier : DeviceConfigReapplier, ILiveDanteExpansionInitComponent
{
    [ImportingConstructor]
    private LiveDanteExpansionDualDomainConfigReapplier(LiveDanteExpansionDualDomainConfigurationProvider configurationProvider) : base(configurationProvider) {}
}
