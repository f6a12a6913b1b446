using System;

namespace TempestDante.Metering
{
    /// <summary>
    /// A stateless class that contains utility functions concerning slot numbers and allocation.
    /// </summary>
    internal static class SlotNumbers
    {
        /// <summary>
        /// The first slot number that can be allocated if no slots are being used.
        /// </summary>
        public const Int32 InitialSlotValue = 0;

        /// <summary>
        /// The last slot number that can be allocated if no slots are being used.
        /// </summary>
        public const Int32 MaxSlotValue = 0x1FFF;

        /// <summary>
        /// Determines the next valid slot number to use. If no slots have ever been instantiated, the default initial
        /// slot starts at 1 (slot zero does not exist).
        /// </summary>
        /// <returns>The next valid slot number to use.</returns>
        public static Int32 GetFirstSlot()
        {
            return InitialSlotValue + 1;
        }

        /// <summary>
        /// Determines whether a valid slot number falls within the range defined by the constants <see cref="InitialSlotValue"/> and 
        /// <see cref="MaxSlotValue"/>. It is essential that slots are not allocated outside of this range, since other slots are used
        /// for a different service (the re-initializer).
        /// </summary>
        /// <param name="slotNumber">The slot number to test.</param>
        /// <returns>True if the slot number falls within the valid range, false if outside.</returns>
        public static Boolean IsValidSlot(this Int32 slotNumber)
        {
            return slotNumber != default && !(slotNumber > MaxSlotValue);
        }
    }
}
