using System;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
	/// <summary>
	/// <para>
	/// Provides a dual-domain resources usage report.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="ResourcesUsage"/>
	/// <seealso cref="IReportsDualDomainResourcesUsage"/>
	/// 
	internal abstract class PaneLayout : IReportsDualDomainResourcesUsage
	{
		/// <summary>
		/// <para>
		/// Occurs when the resources usage changes.
		/// </para>
		/// </summary>
		/// 
		public abstract event EventHandler UsageChanged;

		/// <summary>
		/// Explicit implementation: reading Usage through the interface always throws
		/// NotSupportedException.
		/// </summary>
		ResourcesUsage IReportsDualDomainResourcesUsage.Usage {
			get { throw new NotSupportedException(); }
		}
	}
}
