/*
 * Gives aggregation the one imported Live Dante Expansion usage reporter as a one-item sequence.
 * It is exported as a shared part, both under its own type and as a reporter provider.
 */
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using System.ComponentModel.Composition;
using System.Collections.Generic;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    ///     Exports Live Dante Expansion resources usage reporters.
    /// </summary>
    [Export( typeof( PRIRORA.DualDomainRouting.Reporting.IProvidesResourcesUsageReportersForAggregation ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export]
    sealed class CommandDesignerMethodTree : IProvidesResourcesUsageReportersForAggregation
    {
        readonly IReportsLdeDualDomainResourcesUsage reporter;

        [ImportingConstructor]
        CommandDesignerMethodTree( 
            IReportsLdeDualDomainResourcesUsage usageReporter )
        {
            reporter = usageReporter;
        }

        /// <summary>
        /// Each enumeration yields the single reporter injected at construction, so callers always
        /// see exactly one element.
        /// </summary>
        public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
        {
            get
            {
                yield return reporter;
            }
        }
    }
}
