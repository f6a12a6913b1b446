/*
 * Exposes the one imported LDE dual-domain usage reporter as a shared part, under both the
 * aggregation interface and its own type.
 */
namespace LiveDanteExpansion.DualDomain
{
  using System.ComponentModel.Composition;
  using DualDomainRouting.Reporting;
  using Reporting;

  [Export(typeof (IProvidesResourcesUsageReportersForAggregation))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  internal sealed class LdeResourcesUsageReportersProvider : IProvidesResourcesUsageReportersForAggregation
  {
    private readonly IReportsLdeDualDomainResourcesUsage reporter;

    [ImportingConstructor]
    private LdeResourcesUsageReportersProvider(IReportsLdeDualDomainResourcesUsage reporter)
    {
      this.reporter = reporter;
    }

    public System.Collections.Generic.IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
    {
      // Each enumeration yields exactly one element, the imported reporter.
      get { yield return reporter; }
    }
  }
}
