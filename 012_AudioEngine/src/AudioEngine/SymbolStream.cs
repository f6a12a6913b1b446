/*
 * An input whose output slot is the silence route while it is not connected. Once connected, the
 * slot is the IO start slot plus its connected slot index, so index 2 gives IO_START_SLOT + 2.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    sealed class SymbolStream : CoreInput
    {
        internal SymbolStream(int activeSession) : base(activeSession)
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
                return FixedRoutes.IO_START_SLOT + ConnectedSlotIndex;
            }
        }

        public override int DefaultOutputSlot
        {
            get { return FixedRoutes.SILENCE; }
        }
    }
}
