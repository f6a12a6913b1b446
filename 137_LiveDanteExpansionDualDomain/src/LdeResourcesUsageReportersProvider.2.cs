/*
 * Exposes the single imported Live Dante Expansion resources usage reporter as a sequence. The
 * class is exported both under its own type and as a provider of reporters for aggregation.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Provides access to the <see cref="IReportsDualDomainDeviceResourcesUsage"/>
    /// implementations in this assembly.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
    internal sealed class LdeResourcesUsageReportersProvider : IProvidesResourcesUsageReportersForAggregation
    {
        private readonly IReportsLdeDualDomainResourcesUsage resourcesUsageReporter;

        [ImportingConstructor]
        private LdeResourcesUsageReportersProvider(IReportsLdeDualDomainResourcesUsage resourcesUsageReporter)
        {
            this.resourcesUsageReporter = resourcesUsageReporter;
        }

        public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
        {
            get
            {
                // This property is an iterator: each enumeration yields exactly one element, the
                // same reporter instance that was passed to the constructor.
                yield return resourcesUsageReporter;
            }
        }
    }
}
