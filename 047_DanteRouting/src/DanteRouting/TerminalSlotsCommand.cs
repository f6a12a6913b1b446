/*
 * Exposes the TERMSLOT diagnostic command, which displays assignments of Dante routables to
 * terminal slots. The inherited base receives the source and destination slot-assignment
 * registries and provides the CmdCallback that handles the command. This class adds only the
 * command definition, whose three optional arguments narrow the output by host domain, terminal
 * number and slot.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(ICommand))]
    internal sealed class TerminalSlotsCommand
    	: ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>,
    	  ICommand
    {
        private TerminalSlotsCommand() 
			: base( DanteAudioSlotAssignmentRegistry.Sources,
			        DanteAudioSlotAssignmentRegistry.Dests )
		{
		}

		/// <summary>
		/// Each read of this property builds a new Cmd instance.
		/// </summary>
		public CmdBase Cmd
    	{
    		get
    		{
    			return 	new Cmd("TERMSLOT",
    				        "Displays assignments of Dante routables to terminal slots.",
    				        base.CmdCallback,
                            new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
                            new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                            new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
    		}
    	}
    }
}
