/*
 * Defines the "Termslot" diagnostic command by giving the inherited terminal-slot command the DSP
 * audio slot assignment registries for sources and dests. Its callback, CmdCallback, comes from
 * the base class. The three optional argument names are literals, so any code that reads them by
 * name must use the same spelling.
 */
namespace DspIO
{
    using PRIRORA.CmdInterp;

    internal sealed class DspTerminalSlotsCommand : PRIRORA.RoutingEngine.Diagnostics.ShowTerminalSlotsAssignmentsCommandBase<PRIRORA.DspIO.IDspSource, PRIRORA.DspIO.IDspDest>
    {
        internal DspTerminalSlotsCommand()
            : base( PRIRORA.DspIO.DspAudioSlotAssignmentRegistry.Sources, PRIRORA.DspIO.DspAudioSlotAssignmentRegistry.Dests )
        {
        }

        public CmdBase Command
            => new Cmd(
                "Termslot",
                "Queries assignments of routable DSP audio sources and dests to terminal slots.",
                this.CmdCallback,
                new OptionalArgument( "domainName", "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots." ),
                new OptionalArgument( "terminalNumber", "Number of the terminal at the host(s) of interest." ),
                new OptionalArgument( "terminalSlot", "Number of the slot at the terminal(s) of interest." ) );
    }
}
