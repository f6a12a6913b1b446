/*
 * Shared server bootstrap component with no code of its own. Its behaviour is inherited from
 * InitComponentImporter over IOfflineSetupInitComponent, the contract under which the
 * offline-setup handlers here are exported.
 */
using System.ComponentModel.Composition;

using PRIRORA.UtilsLib.Composition;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]

	internal sealed class MenuItemAttributeBuilderType : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
	{
		public MenuItemAttributeBuilderType()
		{
		}
	}
}
