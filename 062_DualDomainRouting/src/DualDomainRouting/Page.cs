using PRIRORA.DualDomainRouting.Reporting;
using System;
using System.Collections.Generic;

namespace DualDomainRouting
{
	/// <summary>
	/// <para>
	/// Provides a set of dual-domain resources usage reporters for aggregation.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="IProvidesResourcesUsageReportersForAggregation"/>
	///
	internal abstract class Page : IProvidesResourcesUsageReportersForAggregation
	{
		/// <summary>
		/// Explicit implementation: the reporters are reachable only through the interface, and
		/// reading them always throws.
		/// </summary>
		IEnumerable<IReportsDualDomainDeviceResourcesUsage> IProvidesResourcesUsageReportersForAggregation.
			Reporters {
			get { throw new NotSupportedException(); }
		}
	}
}
