/*
 * Abstract base for dual-domain resource-usage reporters. Derived types supply only the
 * UsageChanged event, and reading Usage through the interface always throws NotSupportedException.
 */
using System;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    internal abstract class DualDomainResourcesUsageReporterBase : IReportsDualDomainResourcesUsage
    {
        protected DualDomainResourcesUsageReporterBase()
        {
        }

        public abstract event EventHandler UsageChanged;

        ResourcesUsage IReportsDualDomainResourcesUsage.Usage { get { throw new NotSupportedException(); } }
    }
}
