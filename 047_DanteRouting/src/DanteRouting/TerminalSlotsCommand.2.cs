/*
 * Implements the TERMSLOT command by handing the Dante source and destination slot-assignment
 * registries to a shared base class. The base class supplies CmdCallback. This class only declares
 * the command's name, help text and three optional arguments.
 */
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.DanteRouting;


namespace PRIRORA.DanteRouting
{
	[System.ComponentModel.Composition.Export(typeof(ICommand))]
	internal sealed class TerminalSlotsCommand : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>, ICommand
	{
		private TerminalSlotsCommand()
			: base(DanteAudioSlotAssignmentRegistry.Sources, DanteAudioSlotAssignmentRegistry.Dests)
		{}
		
		
		
		public CmdBase Cmd
		{
			get
			{
				// Because every argument is optional, the command can be run with none.
				return new Cmd("TERMSLOT", "Displays assignments of Dante routables to terminal slots.", CmdCallback,
					new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
					new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
					new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
			}
		}
	}
}
