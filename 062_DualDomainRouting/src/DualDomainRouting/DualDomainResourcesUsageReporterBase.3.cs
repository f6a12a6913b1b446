using System;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    /// <summary>
    /// Derived reporters supply only the change event; Usage is not available through this base.
    /// </summary>
    internal abstract class DualDomainResourcesUsageReporterBase : IReportsDualDomainResourcesUsage
    {
        #region Public Instance Events
        /// <summary>
        /// Raised when the usage has changed, signaling listeners to refresh.
        /// </summary>
        public abstract event EventHandler UsageChanged;
        #endregion

        #region IReportsDualDomainResourcesUsage Members

        /// <summary>
        /// Reading Usage through the interface always throws NotSupportedException unless a derived
        /// class re-implements it.
        /// </summary>
        ResourcesUsage IReportsDualDomainResourcesUsage.Usage => throw new NotSupportedException();
        #endregion
    }
}
