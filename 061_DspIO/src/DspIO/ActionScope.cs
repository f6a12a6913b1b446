/*
 * Exposes a TERMSLOT console command that queries which DSP audio sources and dests are assigned
 * to terminal slots. The constructor passes the slot registry's source and dest collections to the
 * generic base class, which supplies CmdCallback. The class is exported as an ICommand, so it is
 * discovered by composition rather than created directly.
 */
using System.ComponentModel.Composition;
using PRIRORA.DspIO;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.RoutingEngine.IO;

namespace DspIO
{
    [Export(typeof(ICommand))]
    internal sealed class ActionScope : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>, ICommand
    {
        [ImportingConstructor]
        private ActionScope(NetManager netManager, DspAudioSlotAssignmentRegistry slotRegistry) :
            base(netManager, slotRegistry.Sources, slotRegistry.Dests)
        {
        }

        public CmdBase Cmd
        {
            get
            {
                // Each read builds a new Cmd. All three arguments are optional, so the base
                // callback must handle any mix of domain, terminal number and slot filters,
                // including none at all.
                return new Cmd("TERMSLOT", "Queries assignments of routable DSP audio sources and dests to terminal slots.", CmdCallback,
                    new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."),
                    new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest.")
                );
            }
        }
    }
}
