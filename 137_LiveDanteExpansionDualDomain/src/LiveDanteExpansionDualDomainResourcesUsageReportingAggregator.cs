/*
 * Exposes the expansion's resources-usage reporter, imported through
 * IReportsLdeDualDomainResourcesUsage, to any consumer of
 * IProvidesResourcesUsageReportersForAggregation exports.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

namespace LiveDanteExpansion.DualDomain;

[PartCreationPolicy(CreationPolicy.Shared)]
[Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
internal sealed class LiveDanteExpansionDualDomainResourcesUsageReportingAggregator : IProvidesResourcesUsageReportersForAggregation
{
    private readonly IReportsLdeDualDomainResourcesUsage reporter;

    [ImportingConstructor]
    private LiveDanteExpansionDualDomainResourcesUsageReportingAggregator(IReportsLdeDualDomainResourcesUsage reporter)
    {
        this.reporter = reporter;
    }

    /// <summary>
    /// An iterator that yields exactly one item. Each enumeration restarts and returns the same
    /// imported reporter, so aggregators always see a one-item sequence.
    /// </summary>
    public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
    {
        get
        {
            yield return reporter;
        }
    }
}
