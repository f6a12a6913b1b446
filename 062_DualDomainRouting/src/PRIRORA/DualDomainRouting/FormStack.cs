/*
 * Abstract usage reporter base that leaves UsageChanged to subclasses. Its explicitly implemented
 * Usage throws NotSupportedException whenever it is read through the interface.
 */
using System;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;

namespace PRIRORA.DualDomainRouting
{
	internal abstract class FormStack : IReportsDualDomainResourcesUsage
	{
        #region IReportsDualDomainResourcesUsage

        public abstract event EventHandler UsageChanged;

        ResourcesUsage IReportsDualDomainResourcesUsage.Usage => throw new NotSupportedException();

        #endregion
    }
}
