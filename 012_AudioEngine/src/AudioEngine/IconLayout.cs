/*
 * Chooses the output slot: a connected input maps to IO_START_SLOT plus its connected index,
 * otherwise to the SILENCE route.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    internal sealed class IconLayout : CoreInput
    {
        internal IconLayout(int index) : base(index) { }

        public override int OutputSlot => IsConnected ? FixedRoutes.IO_START_SLOT + ConnectedSlotIndex : DefaultOutputSlot;

        public override int DefaultOutputSlot => FixedRoutes.SILENCE;
    }
}
