/*
 * Registers a shared server bootstrap component that passes the domains manager and a one-item
 * detector list, holding only the configured Live Dante Expansion detector, to its
 * QueueStreamDirectoryManager base, and adds no members of its own.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
	/// <summary>
	/// Detects the configured Live Dante Expansion device.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class MethodEditorDirectoryManager : QueueStreamDirectoryManager
	{
		[ImportingConstructor]
		private MethodEditorDirectoryManager(ConfiguredLiveDanteExpansionDetector configuredLiveDanteExpansionDetector)
			: base(CoreComponentsImporter.DomainsManager,
				   new List<ConfiguredDeviceDetector> { configuredLiveDanteExpansionDetector })
		{
		}
	}
}
