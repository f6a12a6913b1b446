/*
 * Registers diagnostic commands with the command interpreter under one shared "DanteRouting"
 * command level. The static constructor creates that level and adds it to the interpreter once per
 * process. Once composition has supplied the imported ICommand parts, each part's Cmd is attached
 * beneath that level. GroupFactory is one such part, offering a terminal-slot listing over the
 * Dante slot assignment registries.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting.Diagnostics
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DiskEditor : InitComponentImporter<ICommand>, IServerBootstrapComponent
	{
		#region Construction

		static DiskEditor()
		{
			commandLevel = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");
			Singleton<Interp>.Instance.AddCmd(commandLevel);
		}

		[ImportingConstructor]
		private DiskEditor()
		{
			TraceConstruction();
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
		#endregion

		#region Methods

		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();

			// Cmd is read only once per component here, and GroupFactory builds a new Cmd on every
			// read, so only this instance ends up in the level.
			foreach (var exportedComponent in Components)
			{
				commandLevel.AddCmd(exportedComponent.Cmd);
			}
		}
		#endregion

		#region Private fields and constants

		private static readonly CmdLevel commandLevel;

		#endregion
	}

	[Export(typeof(ICommand))]
	internal sealed class GroupFactory : PRIRORA.RoutingEngine.Diagnostics.ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>, ICommand
	{
		private GroupFactory()
			: base(DanteAudioSlotAssignmentRegistry.Sources, DanteAudioSlotAssignmentRegistry.Dests)
		{
		}

		public CmdBase Cmd => new Cmd("TERMSLOT", "Displays assignments of Dante routables to terminal slots.",
			CmdCallback, new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
			new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
			new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
	}

}
