namespace PRIRORA.DspIO
{
    using System;

    /// <summary>
    ///     Class to hold event-specific information for output slot changed events.
    /// </summary>
    public sealed class DspSlotEventArgs : EventArgs
    {
        /// <summary>
        /// The leg and slot values are stored as given, with no range check.
        /// </summary>
        private readonly int leg;
        private readonly int slotNumber;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DspSlotEventArgs" /> class.
        /// </summary>
        /// <param name="leg">
        ///     Leg in which the output slot change occurred.
        /// </param>
        /// <param name="slotNumber">
        ///     DSP output slot number.
        /// </param>
        public DspSlotEventArgs(int leg, int slotNumber)
        {
            // Leg comes first in the argument order; swapping the two ints would compile without
            // error.
            this.leg = leg;
            this.slotNumber = slotNumber;
        }

        /// <summary>
        ///     Gets the leg number.
        /// </summary>
        public int Leg
        {
            get
            {
                return this.leg;
            }
        }

        /// <summary>
        ///     Gets the DSP output slot number.
        /// </summary>
        public int SlotNumber
        {
            get
            {
                return this.slotNumber;
            }
        }
    }
}
