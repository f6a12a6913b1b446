/*
 * Exported for composition as a server bootstrap component. At construction it registers a DANTE
 * command level with the interpreter singleton. Once imports are satisfied, it adds every imported
 * ICommand to that level.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System.ComponentModel.Composition;
	using PRIRORA.CmdInterp;
	using PRIRORA.DanteDotNet.Diagnostics;
	using PRIRORA.UtilsLib;
	using PRIRORA.UtilsLib.Platform.Composition;

	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class QueueLoader : InitComponentImporter<ICommand>, IServerBootstrapComponent
	{
		private readonly CmdLevel sessionCollection = new CmdLevel("DANTE", "Dante diagnostics.");

		[ImportingConstructor]
		public QueueLoader()
		{
			TraceConstruction();

			// The level is registered in the constructor, before any command is attached. This way
			// it is already known to the interpreter when HandleImportsSatisfied fills it.
			Singleton<Interp>.Instance.AddCmd(sessionCollection);
		}

		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();

			foreach (ICommand command in Components)
			{
				command.AddToLevel(sessionCollection);
			}
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
	}
}
