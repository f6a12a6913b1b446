/*
 * Provides the TERMSLOT console command, which displays assignments of Dante sources and
 * destinations to terminal slots. All behaviour lives in the generic base class: the constructor
 * takes the source and destination registries from the Dante slot-assignment registry and passes
 * them, with the NetManager, to that base. The base also supplies CmdCallback. The command takes
 * three optional arguments, narrowing the output by host domain name, terminal number and slot
 * number.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DanteRouting.Diagnostics
{
    [Export(typeof(ICommand))]
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    internal sealed class ShowTerminalSlotsAssignmentsCommand
        : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>,
          ICommand
    {
        #region Constructors & Destructors

        /// <summary>
        /// MEF supplies the NetManager and the combined slot-assignment registry, which is split
        /// into its source and destination halves for the base class.
        /// </summary>
        [ImportingConstructor]
        private ShowTerminalSlotsAssignmentsCommand(NetManager netManager, DanteAudioSlotAssignmentRegistry registries)
            : base(netManager, registries.Sources, registries.Dests)
        {}

        #endregion
        #region ICommand Properties

        /// <summary>
        /// A new Cmd is built on each read. All three arguments are optional and are interpreted by
        /// the base class's CmdCallback.
        /// </summary>
        public CmdBase Cmd =>
            new Cmd("TERMSLOT",
                    "Displays assignments of Dante routables to terminal slots.",
                    CmdCallback,
                    new OptionalArgument("domainName",
                                         "I/O Net Host domain within which to display "
                                         + "assignments of Dante audio I/O to terminal slots."),
                    new OptionalArgument("terminalNumber",
                                         "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument("terminalSlot",
                                         "Number of the slot at the terminal(s) of interest."));

        #endregion
    }
}
