/*
 * Exposes the TERMSLOT diagnostic command for DSP audio terminal slot assignments. The constructor
 * hands the source and destination slot assignment registries to the generic base class. The
 * command built by OrderAssistant routes to the base class's CmdCallback and takes three optional
 * filters: host domain, terminal number and slot number.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine.Diagnostics;

namespace DspIO
{
    internal sealed class DockingPaneSerializerEditorSerializer : ShowTerminalSlotsAssignmentsCommandBase<IDspSource, IDspDest>
    {
        internal DockingPaneSerializerEditorSerializer()
            : base(DspAudioSlotAssignmentRegistry.Sources, DspAudioSlotAssignmentRegistry.Dests)
        {
        }

        public CmdBase OrderAssistant
        {
            get
            {
                return new Cmd("TERMSLOT", "Queries assignments of routable DSP audio sources and dests to terminal slots.", CmdCallback,
                    new OptionalArgument(PartitionSiteEditorSerializer.parentUri, "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."),
                    new OptionalArgument("terminalNumber", "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument("terminalSlot", "Number of the slot at the terminal(s) of interest."));
            }
        }
    }
}
