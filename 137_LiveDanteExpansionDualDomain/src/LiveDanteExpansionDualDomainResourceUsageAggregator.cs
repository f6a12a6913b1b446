/*
 * Exposes the single imported LDE dual-domain resources usage reporter as a one-item sequence for
 * aggregation. It is exported both by its interface and by its concrete type, so the sample rate
 * handler can import it directly.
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
    internal sealed class LiveDanteExpansionDualDomainResourceUsageAggregator :
        IProvidesResourcesUsageReportersForAggregation
    {
        private readonly IReportsLdeDualDomainResourcesUsage resourcesUsageReporter;

        [ImportingConstructor]
        private LiveDanteExpansionDualDomainResourceUsageAggregator(IReportsLdeDualDomainResourcesUsage resourcesUsageReporter)
        {
            this.resourcesUsageReporter = resourcesUsageReporter;
        }

        public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
        {
            // Each enumeration yields exactly one item, the same reporter instance.
            get { yield return resourcesUsageReporter; }
        }
    }
}
