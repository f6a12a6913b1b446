/*
 * Gives an IO input's output slot: FixedRoutes.IO_START_SLOT plus its connected slot index while
 * connected, otherwise FixedRoutes.SILENCE.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    internal sealed class IoInput : CoreInput
    {
        internal IoInput(int index) : base(index)
        {
        }

        public override int OutputSlot
        {
            get
            {
                if (!IsConnected)
                {
                    return DefaultOutputSlot;
                }

                // Connected slot indices are offsets into the IO block, so connected slot index 3
                // yields IO_START_SLOT + 3.
                return FixedRoutes.IO_START_SLOT + ConnectedSlotIndex;
            }
        }

        public override int DefaultOutputSlot
        {
            get
            {
                return FixedRoutes.SILENCE;
            }
        }
    }
}
