using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
    /// <summary>
    /// Class representing an IO device input, i.e. a object that can
    /// be driven by other signal sources (using a CoreInput object other than
    /// the default DefaultInput).
    /// </summary>
    internal sealed class IconOptions : CoreInput
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="slotNum">slot number</param>
        internal IconOptions(int slotNum) : base(slotNum)
        {
        }

        //--------------------- HARDWARE IO INTERFACE ------------------------

        /// <summary>
        /// Return the hardware output mapped to this input.
        /// </summary>
        public override int OutputSlot
        {
            get
            {
                // A connected input maps to its slot offset from MADI_START_SLOT; for example,
                // slot index 3 gives MADI_START_SLOT + 3.
                return (IsConnected == false)
                           ? DefaultOutputSlot
                           : FixedRoutes.MADI_START_SLOT + ConnectedSlotIndex;
            }
        }

        /// <summary>
        /// Returns the default (unconnected) value for the hardware output mapped
        /// to this input. In this case it is FixedRoutes.SILENCE, i.e. silence.
        /// </summary>
        public override int DefaultOutputSlot
        {
            // An unconnected input reports silence.
            get { return FixedRoutes.SILENCE; }
        }
    }
}
