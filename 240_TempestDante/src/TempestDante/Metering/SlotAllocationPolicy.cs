using PRIRORA.TempestDante.Metering;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TempestDante.Metering
{
    /// <summary>
    /// Provides a <see cref="SlotRange"/> slot allocation policy for repeated allocation/deallocation of
    /// meter slot numbers.
    /// </summary>
    internal sealed class SlotAllocationPolicy
    {
        #region Fields
        /// <summary>
        /// Provides synchronisation.
        /// </summary>
        private readonly ReaderWriterLockSlim slotLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Maintains a dictionary of allocated slots.
        /// </summary>
        private readonly Dictionary<int, SlotRange> slotRanges = new Dictionary<int, SlotRange>();
        /// <summary>
        /// Maintains a dictionary of slot arrays allocated to each range.
        /// </summary>
        private readonly Dictionary<SlotRange, int[]> rangeSlots = new Dictionary<SlotRange, int[]>();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes this instance of the <see cref="SlotAllocationPolicy"/> type.
        /// </summary>
        public SlotAllocationPolicy()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Attempts to allocate slots.
        /// </summary>
        /// <param name="range">Specifies how many slots to allocate.</param>
        /// <returns>True if the specified slots were allocated, otherwise false.</returns>
        public bool Allocate(SlotRange range)
        {
            // Check for allocation.
            uint slotCount = range.Count;
            // The slot array is sized from range.Count before the lock is taken, so a count of
            // zero allocates an empty array and always succeeds.
            int[] slots = new int[slotCount];
            // Keep our place.
            int slot = MeterSlotHelper.GetFirstSlot();

            // Synchronise.
            slotLock.EnterWriteLock();
            // Slots are found first-fit from slot 1 upward, so freed slots are reused. For
            // example, with 1 to 3 taken and 2 then freed, a two-slot request gets 2 and 4.
            try
            {
                // Consider all slots.
                for (int count = 0; count < slotCount; count++)
                {
                    // Scan to next slot number when cannot allocate yet.
                    while (slotRanges.ContainsKey(slot))
                    {
                        // Step to the next slot number.
                        slot++;

                        // Check for invalid slot number.
                        if (!slot.IsValidSlot())
                        {
                            // Out of slots; release the slots claimed so far.
                            for (int claimed = 0; claimed < count; claimed++)
                            {
                                slotRanges.Remove(slots[claimed]);
                            }
                            return false;
                        }
                    }

                    // Add the slot entry.
                    slots[count] = slot;
                    // Cache the slot and range mapping.
                    slotRanges[slot] = range;
                }

                // Create the slot array mapping.
                rangeSlots[range] = slots;
                // Indicate allocated slots.
                range.Numbers = slots;
            }
            finally
            {
                // If slots run out partway, the slots already written to slotRanges are released,
                // and the range gets no Numbers or rangeSlots entry.
                slotLock.ExitWriteLock();
            }

            // Finished.
            return true;
        }

        /// <summary>
        /// Attempts to deallocate a range of slots.
        /// </summary>
        /// <param name="range">Specifies the slot range to deallocate.</param>
        /// <returns>True if deallocation occured, otherwise false is returned specifying the
        /// range was not allocated.</returns>
        public bool Deallocate(SlotRange range)
        {
            // Synchronise.
            slotLock.EnterWriteLock();
            // Deallocate returns false for a range that is unknown or already released.
            try
            {
                // Attempt to locate slot array.
                if (!rangeSlots.TryGetValue(range, out int[] slots))
                {
                    // Not allocated.
                    return false;
                }

                // Deallocate the slots.
                foreach (int slot in slots)
                {
                    // Release the slot.
                    slotRanges.Remove(slot);
                }

                // Remove the slot array mapping.
                rangeSlots.Remove(range);

                // Indicate no slots.
                range.Numbers = Enumerable.Empty<int>();
            }
            finally
            {
                // The lock is released in finally so that an exception inside cannot leave the
                // write lock held.
                slotLock.ExitWriteLock();
            }

            // Finished.
            return true;
        }

        /// <summary>
        /// Empties the policy of all its allocations.
        /// </summary>
        public void Clear()
        {
            // Synchronise.
            slotLock.EnterWriteLock();
            // Clear empties both maps but does not reset Numbers on ranges that were handed out
            // earlier.
            try
            {
                // Clear all slot mappings.
                slotRanges.Clear();
                // Clear all array mappings.
                rangeSlots.Clear();
            }
            finally
            {
                // Synchronise.
                slotLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the slots for the specified slot range, or null if not known.
        /// </summary>
        /// <param name="range">Specifies the range.</param>
        public int[] GetSlots(SlotRange range)
        {
            // Synchronise.
            slotLock.EnterReadLock();
            // A read lock lets many lookups run at once while allocation and release are kept out.
            try
            {
                // Locate if known.
                return rangeSlots.TryGetValue(range, out int[] slots) ? slots : null;
            }
            finally
            {
                // Synchronise.
                slotLock.ExitReadLock();
            }
        }
        #endregion
    }
}
