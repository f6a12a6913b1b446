/*
 * Exposes the single LDE dual-domain usage reporter, received by constructor import, as a
 * one-element sequence of reporters for aggregation. The class is shared and exported both under
 * the aggregation contract and as itself.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.DualDomainRouting.Reporting;

    using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

    [Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ComponentEditorActivityService : IProvidesResourcesUsageReportersForAggregation
    {
        private readonly IReportsLdeDualDomainResourcesUsage reporter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentEditorActivityService"/> class.
        /// </summary>
        [ImportingConstructor]
        private ComponentEditorActivityService(IReportsLdeDualDomainResourcesUsage reporter)
        {
            this.reporter = reporter;
        }

        /// <summary>
        /// The iterator yields the same injected reporter on every enumeration and never yields
        /// more than one item.
        /// </summary>
        public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
        {
            get
            {
                yield return this.reporter;
            }
        }
    }
}
