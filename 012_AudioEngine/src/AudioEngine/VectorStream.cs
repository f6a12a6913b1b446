/*
 * An input tied to an I/O slot that reports as its output the connected slot offset by
 * FixedRoutes.IO_START_SLOT, or silence when unconnected.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    internal sealed class VectorStream : CoreInput
    {
        internal VectorStream(int slotIndex) : base(slotIndex)
        {
        }

        public override int OutputSlot
        {
            // For example, connected slot 3 gives IO_START_SLOT + 3.
            get { return IsConnected ? FixedRoutes.IO_START_SLOT + ConnectedSlotIndex : DefaultOutputSlot; }
        }

        public override int DefaultOutputSlot
        {
            get { return FixedRoutes.SILENCE; }
        }
    }
}
