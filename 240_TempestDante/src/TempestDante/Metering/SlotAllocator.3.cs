using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.TempestDante.Metering;
namespace TempestDante.Metering
{
    /// <summary>
    /// Handles client <see cref="SlotRange"/> to pool slot mapping
    /// and allocations from a pool.
    /// </summary>
    internal sealed class SlotAllocator
    {
        /// <summary>
        /// Shared state protection.
        /// </summary>
        private readonly ReaderWriterLockSlim stateLock = new ReaderWriterLockSlim();
        /// <summary>
        /// The actual client "local" slot.
        /// </summary>
        private readonly Dictionary<int, SlotRange> slotOwners = new Dictionary<int, SlotRange>();
        /// <summary>
        /// The slot range remapping.
        /// </summary>
        private readonly Dictionary<SlotRange, int[]> rangeSlots = new Dictionary<SlotRange, int[]>();
        /// <summary>
        /// Constructs a <see cref="SlotAllocator"/> object.
        /// </summary>
        public SlotAllocator()
        {

        }
        /// <summary>
        /// Allocates slots for a <see cref="SlotRange"/> from the pool.
        /// </summary>
        /// <returns>False if there aren't enough slots available.</returns>
        public bool Allocate(SlotRange slotRange)
        {
            // The length of the new range.
            var count = slotRange.Count;

            // Collect new slots.
            var range = new int[count];
            // The search starts one below FirstSlot because the loop increments before testing, so
            // slot 1 is the first slot tried.
            var slot = SlotLimits.FirstSlot() - 1;

            // Shared direct state access.
            stateLock.EnterWriteLock();
            try
            {
                // Iterate through the needful.
                for (var i = 0; i < count; i++)
                {
                    // The search carries on from the last slot chosen, so a range takes the lowest
                    // free slots in increasing order, e.g. with 1 and 3 taken a count of 2 gets
                    // {2, 4}.
                    do
                    {
                        ++slot;

                        if (!slot.IsInRange())
                        {
                            // Running out of slots partway through gives back the slots already
                            // taken in slotOwners; rangeSlots gets no record and Numbers is left
                            // unchanged.
                            for (var taken = 0; taken < i; taken++)
                            {
                                slotOwners.Remove(range[taken]);
                            }
                            return false;
                        }
                    } while (slotOwners.ContainsKey(slot));

                    // We can now use this specific slot.
                    // So update our records.
                    range[i] = slot;
                    // slotOwners and rangeSlots must stay in step, since Release frees a range's
                    // slots through rangeSlots.
                    slotOwners[slot] = slotRange;
                }

                // Update outgoing state.
                rangeSlots[slotRange] = range;
                // Numbers is set inside the lock so it never disagrees with rangeSlots as seen by
                // other callers.
                slotRange.Numbers = range;
            }
            finally
            {
                stateLock.ExitWriteLock();
            }

            return true;
        }
        /// <summary>
        /// Handles <see cref="SlotRange"/> deallocation.
        /// </summary>
        /// <returns>True on success.  False if the range isn't tracked.</returns>
        public bool Release(SlotRange slotRange)
        {
            // Shared direct state access.
            stateLock.EnterWriteLock();
            try
            {
                int[] range;
                if (!rangeSlots.TryGetValue(slotRange, out range))
                {
                    return false;
                }

                // Remove the raw tracking.
                foreach (var t in range)
                {
                    // A range with count 0 frees nothing here, but its rangeSlots entry is still
                    // removed.
                    slotOwners.Remove(t);
                }
                rangeSlots.Remove(slotRange);

                // Remove it from the nice form.
                slotRange.Numbers = Enumerable.Empty<int>();
            }
            finally
            {
                stateLock.ExitWriteLock();
            }

            return true;
        }
        /// <summary>
        /// Blanks out all the state.
        /// </summary>
        public void Clear()
        {
            // Shared direct state access.
            stateLock.EnterWriteLock();
            try
            {
                slotOwners.Clear();
                rangeSlots.Clear();
            }
            finally
            {
                stateLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Finds the list of slots, if any,
        /// associated with a given <see cref="SlotRange"/>.
        /// </summary>
        /// <returns>The slot list, if present, or null.</returns>
        public int[] FindSlots(SlotRange slotRange)
        {
            stateLock.EnterReadLock();
            try
            {
                int[] slots;
                if (rangeSlots.TryGetValue(slotRange, out slots))
                {
                    return slots;
                }
            }
            finally
            {
                stateLock.ExitReadLock();
            }

            return null;
        }
    }
}
