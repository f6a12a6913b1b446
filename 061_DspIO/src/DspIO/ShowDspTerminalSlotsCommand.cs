/*
 * Diagnostic command that reports which DSP audio sources and dests are assigned to terminal
 * slots, built on a generic base class that is given the DSP slot-assignment registries for both
 * kinds.
 */
namespace DspIO
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DspIO;
    using PRIRORA.RoutingEngine.Diagnostics;

    internal sealed class ShowDspTerminalSlotsCommand : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>
    {

        /// <summary>
        ///     Initializes a new instance of the <see cref="ShowDspTerminalSlotsCommand" /> class.
        /// </summary>
        internal ShowDspTerminalSlotsCommand()
            : base(DspAudioSlotAssignmentRegistry.Sources, DspAudioSlotAssignmentRegistry.Dests)
        {
        }

        public CmdBase TermslotCommand
        {
            get
            {
                // A new Cmd is built on each get, and the inherited CmdCallback handles it; all
                // three arguments are optional, so each one can be left out.
                return new Cmd(
                    "Termslot",
                    "Queries assignments of routable DSP audio sources and dests to terminal slots.",
                    this.CmdCallback,
                    new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."),
                    new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
            }
        }
    }
}
