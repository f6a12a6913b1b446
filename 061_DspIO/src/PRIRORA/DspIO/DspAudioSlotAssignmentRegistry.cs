/*
 * Holds two process-wide registries, built once by the static constructor, that map a terminal and
 * slot number to the DSP source or destination assigned there. Source lookups key on a stream's
 * receive side and destination lookups on its transmit side; each builds a TerminalSlot from the
 * terminal and slot number and passes it to the base GetAssignment.
 */
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.DspIO
{
    public static class DspAudioSlotAssignmentRegistry
    {
        private static readonly SourceToTerminalSlotAssignmentRegistry mSources;
        private static readonly DestToTerminalSlotAssignmentRegistry mDests;

        #region Public Properties
        static DspAudioSlotAssignmentRegistry()
        {
            mSources = new SourceToTerminalSlotAssignmentRegistry();
            mDests = new DestToTerminalSlotAssignmentRegistry();
        }

        public static SourceToTerminalSlotAssignmentRegistry Sources => mSources;

        public static DestToTerminalSlotAssignmentRegistry Dests => mDests;
        #endregion

        #region Sub classes
        public sealed class SourceToTerminalSlotAssignmentRegistry : TerminalSlotAssignmentRegistry<IDspSource>
        {
            public SourceToTerminalSlotAssignmentRegistry() { }

            public IDspSource GetStreamedAudioSource(IStreamsIn inStream)
            {
                // A null stream gives null instead of throwing, which callers treat as an unknown
                // source.
                return inStream == null ? null : base.GetAssignment(new TerminalSlot(inStream.Rx.Terminal, inStream.Rx.SlotNumber));
            }
        }

        public sealed class DestToTerminalSlotAssignmentRegistry :  TerminalSlotAssignmentRegistry<IDspDest>
        {
            public DestToTerminalSlotAssignmentRegistry() { }

            public IDspDest GetStreamedAudioDest(IStreamsOut outStream)
            {
                // Uses Tx, the sending side, so an output stream finds the destination assigned to
                // its slot.
                return outStream == null ? null : base.GetAssignment(new TerminalSlot(outStream.Tx.Terminal, outStream.Tx.SlotNumber));
            }
        }
        #endregion
    }
}
