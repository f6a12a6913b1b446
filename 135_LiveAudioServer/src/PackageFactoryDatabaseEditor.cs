/*
 * Bootstrap part that hands its base class the shared domains manager and a list holding only the
 * imported ConfiguredLiveDanteExpansionDetector. All behaviour comes from
 * ToolbarResolverDatabaseEditor.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class PackageFactoryDatabaseEditor : ToolbarResolverDatabaseEditor
	{
		[ImportingConstructor]
		private PackageFactoryDatabaseEditor(ConfiguredLiveDanteExpansionDetector detector)
			: base(
			CoreComponentsImporter.DomainsManager,
			new List<ConfiguredDeviceDetector>
			{
				detector
			}) {}
	}
}
