/*
 * Defines the TERMSLOT command, which shows how Dante sources and dests are assigned to terminal
 * slots. The base class gets the net manager and the source and dest halves of the slot-assignment
 * registry. The command's callback, CmdCallback, comes from that base. The domain name, terminal
 * number and slot arguments are all optional.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.CmdInterp;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(ICommand))]
    internal sealed class ShowDanteTerminalSlotsAssignmentsCommand : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>, ICommand
    {
        [ImportingConstructor]
        private ShowDanteTerminalSlotsAssignmentsCommand(NetManager manager, DanteAudioSlotAssignmentRegistry ioBank)
            : base(manager, ioBank.Sources, ioBank.Dests)
        {
        }

        public CmdBase Cmd
        {
            get
            {
                // The argument names given here are the ones under which the inherited CmdCallback
                // receives the user's values.
                return new Cmd("TERMSLOT", "Displays assignments of Dante routables to terminal slots.",
                    CmdCallback,
                    new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
                    new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
            }
        }
    }
}
