/*
 * Registers one shared MEF server bootstrap component that adds no members and takes all of its
 * behaviour from InitComponentImporter over IOfflineSetupInitComponent.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using System.ComponentModel.Composition;
	using UtilsLib.Composition;

	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class CommandCollectionActivityService : InitComponentImporter<IOfflineSetupInitComponent>, IServerBootstrapComponent
	{
	}
}
