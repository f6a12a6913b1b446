/*
 * Exposes the TERMSLOT diagnostic command for listing how Dante audio sources and destinations are
 * assigned to terminal slots. The listing itself comes from the inherited base class, which
 * receives both slot-assignment registries in the constructor.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.RoutingEngine.Diagnostics;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(ICommand))]
    internal sealed class DanteShowTerminalSlotsAssignmentsCommand : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>, ICommand
    {
        #region construction and destruction

        private DanteShowTerminalSlotsAssignmentsCommand()
            : base(DanteAudioSlotAssignmentRegistry.Sources, DanteAudioSlotAssignmentRegistry.Dests)
        { }

        #endregion

        #region ICommand implementation

        public CmdBase Cmd
        {
            get
            {
                // A new Cmd is built on every read, and CmdCallback comes from the base class. The
                // three optional arguments name a domain, a terminal number and a slot, and the
                // callback decides how they narrow the output.
                return new Cmd("TERMSLOT", "Displays assignments of Dante routables to terminal slots.",
                    CmdCallback, new OptionalArgument("domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
                    new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
            }
        }

        #endregion
    }
}
