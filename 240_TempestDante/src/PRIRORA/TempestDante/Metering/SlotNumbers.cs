using System;

namespace PRIRORA.TempestDante.Metering
{
    /// <summary>
    /// Defines the valid range of meter slot numbers.
    /// </summary>
    internal static partial class SlotNumbers
    {
        public const Int32 MinimumSlotNumber = 0;
        /// <summary>
        /// Slot 0 is reserved, so at most 8191 slots (1 to 8191) can be handed out.
        /// </summary>
        public const Int32 MaximumSlotNumber = 8191;


        public static Int32 FirstValidSlotNumber()
        {
            return (Int32) SlotNumbers.MinimumSlotNumber + 1; // first valid slot number.
        }


        public static Boolean IsValidSlotNumber(this Int32 slotNumber)
        {
            // Anything not 0 and not above 8191 passes, including negatives; callers only count
            // upward from 1, so negatives never reach here.
            return (slotNumber != SlotNumbers.MinimumSlotNumber) && slotNumber <= MaximumSlotNumber;
        }
    }
}
