using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SolteRen;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
    /// <summary>
    /// A class that stores the mapping between slot numbers (all slots ever allocated) and specific <see cref="SlotRange"/> instances.
    /// This is used by all clients when they must allocate a slot for sending commands and for reserving a slot for a specific
    /// meter.
    /// </summary>
    internal sealed class SlotAllocator
    {
        private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim();
        private readonly Dictionary<int, SlotRange> rangesBySlot = new Dictionary<int, SlotRange>();
        /// <summary>
        /// Kept in step with rangesBySlot: every slot in an array here maps back to that range, and
        /// both change only under the write lock.
        /// </summary>
        private readonly Dictionary<SlotRange, int[]> slotsByRange = new Dictionary<SlotRange, int[]>();

        public SlotAllocator()
        {

        }

        /// <summary>
        /// Attempts to allocate the specified slot count and assign the allocated slots to the provided slot range instance. If
        /// successful, the range instance will always reference the same collection of allocated slots.
        /// </summary>
        /// <param name="range">The range instance that will exclusively manage all allocations it obtained.</param>
        /// <returns>True if the slots were obtained, false if any failure.</returns>
        public bool AllocateSlots(SlotRange range)
        {
            uint count = range.Count;
            int[] numbers = new int[count];
            // The search restarts at slot 1 on every call, so gaps left by freed ranges are reused
            // first.
            int slot = SlotNumbers.GetFirstSlot();

            syncLock.EnterWriteLock();
            try
            {
                for (int index = 0; index < count; index++)
                {
                    // Skips slots already taken, including those claimed earlier in this same
                    // call.
                    while (rangesBySlot.ContainsKey(slot))
                    {
                        slot++;

                        // Running past 0x1FFF ends the allocation with false.
                        if (!slot.IsValidSlot())
                        {
                            for (int claimed = 0; claimed < index; claimed++)
                            {
                                rangesBySlot.Remove(numbers[claimed]);
                            }

                            return false;
                        }
                    }

                    numbers[index] = slot;
                    // The slot is claimed at once, so the next index's search moves past it.
                    rangesBySlot[slot] = range;
                }

                slotsByRange[range] = numbers;
                // The range gets the same array that is stored here, so GetSlots and range.Numbers
                // refer to one instance.
                range.Numbers = numbers;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Given a slot range previously passed into <see cref="AllocateSlots(SlotRange)"/>, frees all of the allocated resources maintained
        /// within the range.
        /// </summary>
        /// <param name="range">A range that has all of its allocated slots released back into the collection. Afterwards, the 
        /// referenced instance will have its <see cref="SlotRange.Numbers"/> property initialized to an empty collection.</param>
        /// <returns>True if freed, false if the specified range isn't present in the range collection.</returns>
        public bool FreeSlots(SlotRange range)
        {
            syncLock.EnterWriteLock();
            try
            {
                if (!slotsByRange.TryGetValue(range, out int[] numbers))
                {
                    return false;
                }
                else
                {
                    foreach (var number in numbers)
                    {
                        rangesBySlot.Remove(number);
                    }

                    slotsByRange.Remove(range);
                    // The range is left with an empty sequence rather than null.
                    range.Numbers = Enumerable.Empty<int>();
                }
            }
            finally
            {
                syncLock.ExitWriteLock();
            }

            return true;
        }

        /// <summary>
        /// Frees all of the slots that are in the collection. This should only be used when an entire network has
        /// been reset and the meter values are no longer remotely available. Any ranges that are still being used will continue to 
        /// have their allocated slots listed in their <see cref="SlotRange.Numbers"/> property (but this property most likely contains
        /// slots that are not longer valid).
        /// </summary>
        public void FreeAllSlots()
        {
            syncLock.EnterWriteLock();
            try
            {
                // Ranges are not told; their Numbers still list slots that may now be given to
                // other ranges.
                rangesBySlot.Clear();
                slotsByRange.Clear();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Attempts to get the allocated slots that are assigned to the given range instance.
        /// </summary>
        /// <param name="range">The range instance to get all the allocated slots from.</param>
        /// <returns>All of the allocated slot numbers, or null if the range instance didn't contain any.</returns>
        public int[] GetSlots(SlotRange range)
        {
            syncLock.EnterReadLock();
            try
            {
                // Returns the stored array itself, not a copy.
                return slotsByRange.TryGetValue(range, out int[] numbers) ? numbers : null;
            }
            finally
            {
                syncLock.ExitReadLock();
            }
        }
    }
}
