/*
 * Registers a shared server bootstrap component that passes the domains manager and a one-item
 * list holding the configured Live Dante Expansion detector to its base.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
	/// <summary>
	/// Bootstraps detection of the configured Live Dante Expansion.
	/// </summary>
	[Export(typeof(PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class LiveDanteExpansionBootstrapComponent : DiskTypeActivityQueue
	{

		[ImportingConstructor]
		private LiveDanteExpansionBootstrapComponent(PRIRORA.LiveDanteExpansion.DualDomain.ConfiguredLiveDanteExpansionDetector ldeDetector) : base(PRIRORA.SolraLor.CoreComponentsImporter.DomainsManager, new List<PRIRORA.DualDomainRouting.ConfiguredDeviceDetector>() {ldeDetector})
		{
			
		}
	}
}
