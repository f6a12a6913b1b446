/*
 * Builds the "Termslot" console query over the DSP audio slot-assignment registry. It passes that
 * registry's sources and dests to the shared terminal-slot query base. It exposes three optional
 * filters: host domain, terminal number and slot.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DspIO
{
	/// <summary>
	/// Collection of source and dest assignments of DSP audio I/O to I/O net domains, with query functionality.
	/// </summary>
	internal sealed class AudioTerminalSlotAssignments : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>
	{
		internal AudioTerminalSlotAssignments()
			: base(DspAudioSlotAssignmentRegistry.Sources,
			       DspAudioSlotAssignmentRegistry.Dests)
		{
		}

		/// <summary>
		/// A new Cmd is built on each access. The argument names and CmdCallback come from the base
		/// class, and every filter may be omitted.
		/// </summary>
		public CmdBase CommandInterface => new Cmd(
			"Termslot", 
			"Queries assignments of routable DSP audio sources and dests to terminal slots.", 
			CmdCallback,
			new OptionalArgument(ArgumentDomainName, "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."), 
			new OptionalArgument(ArgumentTerminalNumber, "Number of the terminal at the host(s) of interest."), 
			new OptionalArgument(ArgumentTerminalSlot, "Number of the slot at the terminal(s) of interest."));
	}
}
