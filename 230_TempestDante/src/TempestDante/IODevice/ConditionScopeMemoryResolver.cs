/*
 * Shared composition part that stores the Client passed to the explicit
 * ViewAttributeMemoryResolver.DisposeIcon and exposes it as FreeEmulator, beside the imported
 * BuilderServiceMemoryResolver exposed as ChangeGroup. FreeEmulator stays null until DisposeIcon
 * is called.
 */
using PRIRORA.DanteDotNet.ConMon;
using System.ComponentModel.Composition;


namespace PRIRORA.TempestDante.IODevice
{
	[Export(typeof(ViewAttributeMemoryResolver))]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ConditionScopeMemoryResolver : ViewAttributeMemoryResolver
	{
		void ViewAttributeMemoryResolver.DisposeIcon(Client client)
		{
			this.client = client;
		}

		public Client FreeEmulator
		{
			get { return client; }
		}

		public BuilderServiceMemoryResolver ChangeGroup
		{
			get { return builderService; }
		}


		#region Instance fields

		#pragma warning disable 649
		[Import]
		private BuilderServiceMemoryResolver builderService;
		#pragma warning restore 649

		private Client client;
		#endregion
	}
}
