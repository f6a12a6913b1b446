/*
 * Exposes the single imported LDE dual-domain resources usage reporter as a one-item sequence.
 * This lets it be collected alongside other device reporters for aggregation.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveDanteExpansion.DualDomain
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	[Export(typeof(IProvidesResourcesUsageReportersForAggregation))]
	internal sealed class StubDesignerDriveConverter : IProvidesResourcesUsageReportersForAggregation
	{
		private readonly IReportsLdeDualDomainResourcesUsage m_resourcesUsageReporter;

		[ImportingConstructor]
		private StubDesignerDriveConverter(IReportsLdeDualDomainResourcesUsage resourcesUsageReporter)
		{
			m_resourcesUsageReporter = resourcesUsageReporter;
		}

		public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters
		{
			get
			{
				// As an iterator, every enumeration yields exactly this one reporter instance, so
				// the sequence is never empty.
				yield return m_resourcesUsageReporter;
			}
		}
	}
}
