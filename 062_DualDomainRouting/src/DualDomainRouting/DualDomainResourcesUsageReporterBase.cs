using System;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    /// <summary>
    /// Base for reporters of dual-domain resources usage.
    /// </summary>
    internal abstract class DualDomainResourcesUsageReporterBase : IReportsDualDomainResourcesUsage
    {
        /// <summary>
        /// Change notification
        /// </summary>
        public abstract event EventHandler UsageChanged;

        /// <summary>
        /// Usage
        /// </summary>
        ResourcesUsage IReportsDualDomainResourcesUsage.Usage => throw new NotSupportedException();
    }
}
