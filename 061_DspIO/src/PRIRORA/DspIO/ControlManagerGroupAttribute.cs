/*
 * Defines the TERMSLOT command, which reports how DSP audio sources and dests are assigned to
 * terminal slots. The base class is handed the two slot-assignment registries and supplies the
 * CmdCallback that DisableGroup binds to the command.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.Diagnostics;

using Console = System.Console;

namespace PRIRORA.DspIO
{
    /// Provides the command querying terminal slot assignments of DSP audio I/O.
    internal sealed class ControlManagerGroupAttribute :
        ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>
    {
        /// Initializes this.
        internal ControlManagerGroupAttribute()
            : base(DspAudioSlotAssignmentRegistry.Sources,
                   DspAudioSlotAssignmentRegistry.Dests)
        { }

        /// Composes the command in its completed, post-construction state.
        public CmdBase DisableGroup
        {
            // Each read builds a new Cmd, so read it once when registering. All three arguments
            // are optional and narrow the query by host domain, terminal number and terminal slot.
            get
            {
                return new Cmd(
                    "TERMSLOT",
                    "Queries assignments of routable DSP audio sources and dests to terminal slots.",
                    CmdCallback,
                    new OptionalArgument(
                        "domainName",
                        "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."),
                    new OptionalArgument(
                        "terminalNumber",
                        "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument(
                        "terminalSlot",
                        "Number of the slot at the terminal(s) of interest.")
                );
            }
        }
    }
}
