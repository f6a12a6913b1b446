/*
 * Exposes the one imported LDE usage reporter for aggregation. The class is exported both as
 * itself and as IProvidesResourcesUsageReportersForAggregation, so aggregators always see exactly
 * one reporter.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Reports the resource usage by the LiveDanteExpansion.
    /// </summary>
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
    internal sealed class LdeResourcesUsageReportersProvider : IProvidesResourcesUsageReportersForAggregation
    {
        [ImportingConstructor]
        private LdeResourcesUsageReportersProvider(IReportsLdeDualDomainResourcesUsage usageReporter)
        {
            this.usageReporter = usageReporter;
        }

        public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
        {
            get
            {
                // The iterator yields the single reporter lazily, anew on each enumeration.
                yield return usageReporter;
            }
        }

        private readonly IReportsLdeDualDomainResourcesUsage usageReporter;
    }
}
