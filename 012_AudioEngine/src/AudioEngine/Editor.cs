/*
 * Input whose output slot is silence while unconnected and otherwise the MADI start slot offset by
 * its connected slot index.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    internal sealed class Editor : CoreInput
    {
        #region Constructors (1) 

        internal Editor(int index)
            : base(index) { }

        #endregion Constructors 

        #region Properties (2) 

        public override int OutputSlot
        {
            get
            {
                // For example, connected at slot index 3, the result is MADI_START_SLOT + 3.
                if (base.IsConnected == false)  { return DefaultOutputSlot; }
                else                            { return FixedRoutes.MADI_START_SLOT + base.ConnectedSlotIndex; }
            }
        }

        public override int DefaultOutputSlot   { get { return FixedRoutes.SILENCE; } }

        #endregion Properties 
    }
}
