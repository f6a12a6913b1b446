/*
 * Defines the TERMSLOT console command, which queries which terminal slots DSP audio sources and
 * destinations are assigned to. The querying and the handler come from the generic base class,
 * configured here with the DSP slot-assignment source and destination registries.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.Diagnostics;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Command for querying slot assignments from the DSP card I/O.
    ///
    /// Limited to terminal-level queries for now.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="None")]
    internal sealed class OptionsDesignerDatabaseEditor : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>
    {
        /// <summary>
        /// The base class is always bound to the static source and destination registries, so this
        /// command takes no arguments.
        /// </summary>
        internal OptionsDesignerDatabaseEditor() : 
            base(DspAudioSlotAssignmentRegistry.Sources, DspAudioSlotAssignmentRegistry.Dests)
        {}

        /// <summary>
        /// Each read builds a new Cmd bound to the inherited CmdCallback. The domain name, terminal
        /// number and slot are all optional.
        /// </summary>
        public CmdBase GenerateStore
        {
            get
            {
                return new Cmd(
                    "TERMSLOT",
                    "Queries assignments of routable DSP audio sources and dests to terminal slots.",
                    CmdCallback,
                    new OptionalArgument(ClientEventArgsDatabaseEditor.domainName, 
                                         "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."),
                    new OptionalArgument("terminalNumber",
                                         "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument("terminalSlot",
                                         "Number of the slot at the terminal(s) of interest.")
                );
            }
        }
    }
}
