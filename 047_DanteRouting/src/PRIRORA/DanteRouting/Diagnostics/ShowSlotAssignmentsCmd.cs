/*
 * Provides the TERMSLOT console command, which shows how Dante audio sources and destinations are
 * assigned to terminal slots. The listing logic and the CmdCallback it uses come from the generic
 * base class. The base is given the source and destination collections of the slot assignment
 * registry.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Diagnostics;

namespace PRIRORA.DanteRouting.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class ShowSlotAssignmentsCmd : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>,
                                                 ICommand
    {
        [ImportingConstructor]
        private ShowSlotAssignmentsCmd(NetManager domainsManager, DanteAudioSlotAssignmentRegistry registry)
            : base(domainsManager, registry.Sources, registry.Dests)
        {}

        public CmdBase Cmd
        {
            get
            {
                // All three filters are optional, so the command can be run with no arguments. The
                // inherited callback decides how absent filters affect the listing.
                return new Cmd("TERMSLOT", "Displays assignments of Dante routables to terminal slots.", CmdCallback,
                               new OptionalArgument("domainName", "I/O Net Host domain within which to display " +
                                                                  "assignments of Dante audio I/O to terminal slots."),
                               new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                               new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
            }
        }
    }
}
