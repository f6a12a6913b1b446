/*
 * Exports a shared resources-usage reporter under IReportsLdeDualDomainResourcesUsage.
 * DeviceResourcesUsageReporter builds it from an imported Factory and the expansion's dual-domain
 * routes reporter, and the aggregator imports it through that interface.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.DualDomainRouting.Reporting.ResourcesUsage;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

namespace LiveDanteExpansion.DualDomain;

[Export(typeof(IReportsLdeDualDomainResourcesUsage))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class LiveDanteExpansionDualDomainResourcesUsageReporter : DeviceResourcesUsageReporter, IReportsLdeDualDomainResourcesUsage
{
    [ImportingConstructor]
    public LiveDanteExpansionDualDomainResourcesUsageReporter(Factory factory, LiveDanteExpansionDualDomainRoutesReporter routesReporter)
        : base(factory, routesReporter) {}
}
