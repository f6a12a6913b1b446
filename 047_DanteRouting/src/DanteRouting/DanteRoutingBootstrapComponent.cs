/*
 * Exports a shared IServerBootstrapComponent through MEF, built on InitComponentImporter of
 * IDanteRoutingInitComponent, which is the interface the subscription tracker and the channel
 * invalidation handler export. Its own code only traces its construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteRouting
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class DanteRoutingBootstrapComponent : InitComponentImporter<IDanteRoutingInitComponent>, IServerBootstrapComponent
	{
		[ImportingConstructor]
		private DanteRoutingBootstrapComponent()
		{
			TraceConstruction();
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
	}
}
