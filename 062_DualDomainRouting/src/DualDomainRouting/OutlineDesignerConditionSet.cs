using System;

using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    /// <summary>
    /// Incorporates methods and properties common to objects providing dual-domain session
    /// resources usage information.
    /// </summary>
    internal abstract class OutlineDesignerConditionSet : IReportsDualDomainResourcesUsage
    {
        /// <summary>
        /// Gets the session's resources usage
        /// </summary>
        ResourcesUsage IReportsDualDomainResourcesUsage.Usage
        {
            get
            {
                // Accessing usage through this interface always throws; derived classes only
                // supply the change event.
                throw new NotSupportedException();
            }
        }

        public abstract event EventHandler UsageChanged;
    }
}
