/*
 * Offers the generic terminal-slot assignment display, bound to the Dante source and dest slot
 * registries, as a TERMSLOT command that composition picks up.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting.Diagnostics;

using ShowTerminalSlotAssignments = PRIRORA.RoutingEngine.Diagnostics.ShowTerminalSlotsAssignmentsCommandBase<
	PRIRORA.DanteRouting.IDanteAudioSource, PRIRORA.DanteRouting.IDanteAudioDest>;

namespace PRIRORA.DanteRouting
{
	[Export(typeof(ICommand))]
	internal sealed class ShowDanteTerminalSlotAssignments : ShowTerminalSlotAssignments, ICommand
	{
		private ShowDanteTerminalSlotAssignments() : base(
			DanteAudioSlotAssignmentRegistry.Sources,
			DanteAudioSlotAssignmentRegistry.Dests)
		{
		}

		/// <summary>
		/// Builds a new Cmd on each read. All three arguments are optional; their descriptions say
		/// they narrow the display by domain, terminal number and slot, and the base CmdCallback
		/// handles them.
		/// </summary>
		public CmdBase Cmd
		{
			get
			{
				return new Cmd(
					"TERMSLOT",
					"Displays assignments of Dante routables to terminal slots.",
					this.CmdCallback,
					new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
					new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
					new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
			}
		}
	}
}
