/*
 * Base for dual-domain resources usage reporters: subclasses must supply UsageChanged, while the
 * explicitly implemented Usage property always throws NotSupportedException.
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

		// ReSharper disable once OptionalParameterHierarchyMismatch
		ResourcesUsage IReportsDualDomainResourcesUsage.Usage => throw new NotSupportedException();
	}
}
