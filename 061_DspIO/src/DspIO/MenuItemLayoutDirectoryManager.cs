/*
 * Defines the TERMSLOT console command, which shows how DSP audio sources and dests are assigned
 * to terminal slots. The base class receives the source and dest slot-assignment registries and
 * supplies the CmdCallback the command runs. The command takes three optional arguments to narrow
 * the output.
 */
#region Using Directives

using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine.Diagnostics;
using Cmd = PRIRORA.CmdInterp.Cmd;
using CmdArgsDelegate = PRIRORA.CmdInterp.CmdArgsDelegate;
using CmdBase = PRIRORA.CmdInterp.CmdBase;
using OptionalArgument = PRIRORA.CmdInterp.OptionalArgument;

#endregion

namespace DspIO
{

    /// <summary>
    /// Displays the assignments of routable DSP audio sources and dests to terminal slots.
    /// </summary>
    internal sealed class MenuItemLayoutDirectoryManager : ShowTerminalSlotsAssignmentsCommandBase<PRIRORA.DspIO.IDspSource, PRIRORA.DspIO.IDspDest>
    {
        /// <summary>
        /// The registries are passed in the same source-then-dest order as the base class's generic
        /// arguments.
        /// </summary>
        internal MenuItemLayoutDirectoryManager()
            : base(DspAudioSlotAssignmentRegistry.Sources, DspAudioSlotAssignmentRegistry.Dests)
        {
        }

        /// <summary>
        /// A new Cmd is built on each get. Its argument names are plain string literals rather than
        /// shared constants.
        /// </summary>
        public CmdBase ViewPlugin
        {
            get
            {
                return 
                    new Cmd(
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
                                "Number of the slot at the terminal(s) of interest."));
            }
        }
    }
}
