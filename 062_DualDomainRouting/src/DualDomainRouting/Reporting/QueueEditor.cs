/*
 * Implements IReportsDualDomainResourcesUsage with an explicit Usage getter that always throws
 * NotSupportedException, and leaves UsageChanged abstract for derived classes.
 */
using System;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting.Reporting
{
    internal abstract class QueueEditor : IReportsDualDomainResourcesUsage
    {
        protected QueueEditor()
        {
        }

        #region Implementation of IReportsDualDomainResourcesUsage

        ResourcesUsage IReportsDualDomainResourcesUsage.Usage
        {
            get { throw new NotSupportedException(); }
        }

        public abstract event EventHandler UsageChanged;

        #endregion
    }
}
