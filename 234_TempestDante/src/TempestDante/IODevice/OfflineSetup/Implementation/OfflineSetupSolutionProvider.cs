/*
 * Shared server bootstrap component whose base is typed on the offline-setup init components, such
 * as the grouping-id server and the router. It traces its own construction through the bootstrap
 * tracing extension.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class OfflineSetupSolutionProvider : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
	{
		[ImportingConstructor]
		private OfflineSetupSolutionProvider()
		{
			TraceConstruction();
		}

		public void TraceConstruction()
		{
			((IServerBootstrapComponent)this).TraceConstructionExtension();
		}
	}
}
