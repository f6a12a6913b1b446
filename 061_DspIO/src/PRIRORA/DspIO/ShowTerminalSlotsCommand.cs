/*
 * Implements the TERMSLOT diagnostic command, which queries how routable DSP audio sources and
 * dests are assigned to terminal slots. The querying itself comes from the generic base class,
 * which receives the net manager and the source and dest sides of the slot registry. This class
 * only adds the command's name, help text and three optional arguments.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Diagnostics;

namespace PRIRORA.DspIO
{
    [Export(typeof(Diagnostics.ICommand))]
    internal sealed class ShowTerminalSlotsCommand : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>, Diagnostics.ICommand
    {
        /// <summary>
        /// Private, so MEF builds the command; the constructor passes the slot registry's Sources
        /// and Dests to the base class separately.
        /// </summary>
        [ImportingConstructor]
        private ShowTerminalSlotsCommand(NetManager netManager, DspAudioSlotAssignmentRegistry slotRegistry)
            : base(netManager, slotRegistry.Sources, slotRegistry.Dests)
        {
        }

        #region Properties

        /// <inheritdoc />
        public CmdBase Cmd
        {
            get
            {
                const string name = "TERMSLOT";
                const string help = "Queries assignments of routable DSP audio sources and dests to terminal slots.";

                // CmdCallback is inherited from the base class, which handles the arguments.
                CmdArgsDelegate callback = CmdCallback;

                // All three filters are optional, so the command can be run with no arguments.
                var args = new Argument[]
                {
                    new OptionalArgument(DspIOCommandBase.DomainNameArg, "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."),
                    new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest.")
                };

                return new Cmd(name, help, callback, args);
            }
        }

        #endregion
    }
}
