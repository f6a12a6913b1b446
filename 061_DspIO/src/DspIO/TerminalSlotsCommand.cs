/*
 * Defines the "Termslot" console command, which reports how DSP audio sources and dests are
 * assigned to terminal slots. It does this by handing the DspAudioSlotAssignmentRegistry source
 * and dest registries to the generic base command.
 */
namespace DspIO
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DspIO;
    using PRIRORA.RoutingEngine.Diagnostics;
    using PRIRORA.RoutingEngine.IO;
    internal sealed class TerminalSlotsCommand : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>
    {
        internal TerminalSlotsCommand( ) : base( DspAudioSlotAssignmentRegistry.Sources , DspAudioSlotAssignmentRegistry.Dests )
        {
            /* pass */
        }
        /// <summary>
        /// A new Cmd is built on each read. All three arguments are optional and are handled by
        /// CmdCallback.
        /// </summary>
        public CmdBase Command
        {
            get
            {
                CmdBase command = new Cmd( "Termslot", "Queries assignments of routable DSP audio sources and dests to terminal slots." , CmdCallback , new OptionalArgument( "domainName" , "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots." ) , new OptionalArgument( "terminalNumber" , "Number of the terminal at the host(s) of interest." ) , new OptionalArgument( "terminalSlot" , "Number of the slot at the terminal(s) of interest." ) );
                return command;
            }
        }
    }
}
