/*
 * Exposes the LDE's dual-domain resource usage reporter to the aggregation contract as a sequence
 * of exactly one reporter. It is also exported under its own type, and LdeDeviceSampleRateHandler
 * imports it that way.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;

    /// <summary>
    /// Interfaces with the mechanism to report resources usage on an LDE.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
    [Export]
    internal sealed class LdeResourcesUsageReportersProvider : IProvidesResourcesUsageReportersForAggregation
    {
        #region Fields

        /// <summary>
        /// Set once by the constructor and never replaced.
        /// </summary>
        private readonly IReportsLdeDualDomainResourcesUsage ldeDualDomainResourcesUsage;

        #endregion

        #region Constructors and Destructors

        [ImportingConstructor]
        private LdeResourcesUsageReportersProvider(IReportsLdeDualDomainResourcesUsage ldeDualDomainResourcesUsage)
        {
            this.ldeDualDomainResourcesUsage = ldeDualDomainResourcesUsage;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Iterator property: each enumeration yields the same single reporter. Nothing runs until
        /// enumeration, and a null field would be yielded as one null element.
        /// </summary>
        public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
        {
            get
            {
                yield return this.ldeDualDomainResourcesUsage;
            }
        }

        #endregion
    }
}
