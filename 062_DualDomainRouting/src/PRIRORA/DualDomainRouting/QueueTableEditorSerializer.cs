/*
 * Abstract base for usage reporters that leaves UsageChanged to subclasses but throws
 * NotSupportedException when Usage is read through the interface.
 */
using System;
using PRIRORA.DualDomainRouting.Reporting;

namespace PRIRORA.DualDomainRouting
{
    internal abstract class QueueTableEditorSerializer : IReportsDualDomainResourcesUsage
    {
        protected QueueTableEditorSerializer()
        {
        }

        public abstract event EventHandler UsageChanged;

        ResourcesUsage IReportsDualDomainResourcesUsage.Usage => throw new NotSupportedException();
    }
}
