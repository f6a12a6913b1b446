/*
 * Wraps the single imported LDE resources usage reporter as a one-item sequence. It is exported
 * both under the aggregation interface and as its own type, and because it is shared, both imports
 * get the same instance; LdeDeviceSampleRateHandler imports it by type.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Exports the resources usage reporter of the Live Dante Expansion device
    /// for aggregation.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
    [Export]
    internal sealed class LdeResourcesUsageReportersProvider : IProvidesResourcesUsageReportersForAggregation
    {
        [ImportingConstructor]
        private LdeResourcesUsageReportersProvider(IReportsLdeDualDomainResourcesUsage reporter)
        {
            resourcesUsageReporter = reporter;
        }

        public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
        {
            get
            {
                // Iterator body, so each enumeration yields just this one reporter.
                yield return resourcesUsageReporter;
            }
        }

        private readonly IReportsLdeDualDomainResourcesUsage resourcesUsageReporter;
    }
}
