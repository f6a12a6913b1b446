/*
 * Exports a console command, TERMSLOT, that lists which Dante audio sources and destinations are
 * assigned to terminal slots. The generic base class receives the source and destination
 * slot-assignment registries through the constructor and supplies CmdCallback, which does the
 * listing.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.RoutingEngine.Diagnostics;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(ICommand))]
    internal sealed class AssistantList : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>, ICommand
    {
        private AssistantList()
            : base(DanteAudioSlotAssignmentRegistry.Sources, DanteAudioSlotAssignmentRegistry.Dests)
        {
        }

        public CmdBase Cmd
        {
            // Each read of this property builds a new Cmd, and the three optional arguments narrow
            // the listing by I/O Net Host domain, terminal number and slot.
            get { return new Cmd("TERMSLOT", "Displays assignments of Dante routables to terminal slots.", this.CmdCallback, new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."), new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."), new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest.")); }
        }
    }
}
