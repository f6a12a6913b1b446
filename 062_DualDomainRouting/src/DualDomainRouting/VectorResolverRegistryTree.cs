/*
 * Abstract base whose UsageChanged event is left to subclasses, while reading Usage through the
 * interface throws NotSupportedException.
 */
using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    internal abstract class VectorResolverRegistryTree : IReportsDualDomainResourcesUsage
    {
        #region implemented abstract members of IReportsDualDomainResourcesUsage

        public abstract event EventHandler UsageChanged;
        ResourcesUsage IReportsDualDomainResourcesUsage.Usage
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
