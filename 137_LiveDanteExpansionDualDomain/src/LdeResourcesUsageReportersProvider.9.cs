/*
 * Exposes one injected dual-domain resources-usage reporter to MEF as a sequence of reporters for
 * aggregation, with the container building the provider through its private importing constructor.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

    /// <summary>
    /// Shared creation policy makes the container hand every importer the same provider instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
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
                // The iterator yields exactly one item, the same injected reporter on every
                // enumeration.
                yield return this.resourcesUsageReporter;
            }
        }
    }
}
