/*
 * Supplies exactly one resources usage reporter, the imported LDE one, for aggregation. It is
 * exported under both the aggregation interface and its own type. Reporters is an iterator, so
 * each enumeration lazily yields that same single instance.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

namespace LiveDanteExpansion.DualDomain
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
    [Export]
    sealed class LdeResourcesUsageReportersProvider : IProvidesResourcesUsageReportersForAggregation
    {
        [ImportingConstructor]
        LdeResourcesUsageReportersProvider(IReportsLdeDualDomainResourcesUsage resourcesUsageReporter)
        {
            this.resourcesUsageReporter = resourcesUsageReporter;
        }

        readonly IReportsLdeDualDomainResourcesUsage resourcesUsageReporter;

        public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
        {
            get
            {
                yield return resourcesUsageReporter;
            }
        }
    }
}
