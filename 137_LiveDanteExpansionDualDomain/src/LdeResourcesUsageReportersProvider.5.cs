/*
 * Exposes the LDE dual-domain resource usage reporter for aggregation. MEF exports one shared
 * instance both as this type and as the aggregation interface, and Reporters yields the single
 * reporter imported at construction.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Export agent for LDE dual-domain resource usage.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
    internal sealed class LdeResourcesUsageReportersProvider : IProvidesResourcesUsageReportersForAggregation
    {
        private readonly IReportsLdeDualDomainResourcesUsage reporter;

        [ImportingConstructor]
        private LdeResourcesUsageReportersProvider(IReportsLdeDualDomainResourcesUsage reporter) => this.reporter = reporter;

        /// <inheritdoc/>
        public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
        {
            get
            {
                // Being an iterator, each enumeration lazily yields exactly one element, the
                // injected reporter.
                yield return this.reporter;
            }
        }
    }
}
