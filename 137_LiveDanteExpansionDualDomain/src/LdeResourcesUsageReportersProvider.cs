/*
 * Exposes the single imported LDE dual-domain resources-usage reporter as a one-element sequence
 * for aggregation. The class is exported both under the aggregation interface and under its own
 * type.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

namespace LiveDanteExpansion.DualDomain {
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
  [Export]
  sealed class LdeResourcesUsageReportersProvider : IProvidesResourcesUsageReportersForAggregation {

    [ImportingConstructor]
    LdeResourcesUsageReportersProvider(IReportsLdeDualDomainResourcesUsage reporter) {
      ldeResourcesUsageReporter = reporter;
    }

    public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters {
      // This is a deferred iterator, so every enumeration yields exactly one item: the reporter
      // received at construction.
      get { yield return ldeResourcesUsageReporter; }
    }

    readonly IReportsLdeDualDomainResourcesUsage ldeResourcesUsageReporter;
  }
}
