/*
 * Abstract reporter base: subclasses must supply the change event.
 */
using PRIRORA.DualDomainRouting.Reporting;
using System;

namespace DualDomainRouting
{
    internal abstract class ResourcesUsageReporterBase : IReportsDualDomainResourcesUsage
    {
        protected ResourcesUsageReporterBase() { }
        public abstract event EventHandler UsageChanged;
        /// <summary>
        /// This is an explicit implementation, so it can be reached only through the interface, and
        /// it always throws NotSupportedException.
        /// </summary>
        ResourcesUsage IReportsDualDomainResourcesUsage.Usage => throw new NotSupportedException();
    }
}
