/*
 * Defines the TERMSLOT console command. The DSP audio slot assignment registries for sources and
 * dests go to the generic base class, which supplies CmdCallback to answer the query.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace DspIO
{
    internal sealed class ConfigTypeMethodTree : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>
    {
        internal ConfigTypeMethodTree() : base(DspAudioSlotAssignmentRegistry.Sources, DspAudioSlotAssignmentRegistry.Dests) { }

        /// <summary>
        /// Each read builds a new Cmd. The domain argument reuses the shared "domainName" constant,
        /// so it matches the ROUTables command; all three arguments are optional.
        /// </summary>
        public CmdBase ReduceAddin =>
            new Cmd("TERMSLOT", "Queries assignments of routable DSP audio sources and dests to terminal slots.", CmdCallback,
                new OptionalArgument(CommandTypeMethodTree.outputCollection, "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."),
                new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
    }
}
