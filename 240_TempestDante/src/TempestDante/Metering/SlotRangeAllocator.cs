/*
 * Gives SlotRange objects distinct slot numbers and takes them back, keeping two dictionaries in
 * step: one maps each slot to its range, the other maps each range to its slots. Reserve scans
 * upward from slot 1 and takes the lowest free numbers, so numbers freed by Release are reused
 * first. One ReaderWriterLockSlim guards all access, with a write lock for changes and a read lock
 * for GetSlots.
 */
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
    /// <summary>
    /// Reserves and releases slot numbers for slot ranges.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SlotRangeAllocator
    {
        /// <summary>
        /// One lock covers both dictionaries, so a reader never sees one updated without the other.
        /// </summary>
        private readonly ReaderWriterLockSlim slotLock = new ReaderWriterLockSlim();
        private readonly Dictionary<int, SlotRange> rangesBySlot = new Dictionary<int, SlotRange>();
        private readonly Dictionary<SlotRange, int[]> slotsByRange = new Dictionary<SlotRange, int[]>();

        [ImportingConstructor]
        private SlotRangeAllocator()
        {
        }

        /// <summary>
        /// Takes range.Count numbers one at a time, and i never moves back, so each search resumes
        /// after the last slot taken. Example: with 1, 2 and 4 already taken, a count of 2 gets 3
        /// and 5. A count of 0 reserves nothing and succeeds with an empty array.
        /// </summary>
        public bool Reserve(SlotRange range)
        {
            uint slotCount = range.Count;
            int[] reservedSlots = new int[slotCount];
            int i = SlotNumbers.InitialSlot();

            // Reserve slots, these are the slots maintained exclusively by the TempestDante.Metering library
            this.slotLock.EnterWriteLock();
            try
            {
                for (int j = 0; j < slotCount; j++)
                {
                    while (rangesBySlot.ContainsKey(i))
                    {
                        ++i;

                        // If we've exhausted our supply of slots, give back those taken so far and return failure
                        if (SlotNumbers.IsValidSlot(i) == false)
                        {
                            for (int k = 0; k < j; k++) rangesBySlot.Remove(reservedSlots[k]);
                            return false;
                        }
                    }

                    reservedSlots[j] = i;
                    rangesBySlot[i] = range;
                }

                // Both are set only after every slot is found, so a range is either fully recorded
                // or not recorded at all.
                slotsByRange[range] = reservedSlots;
                range.Numbers = reservedSlots;
            }
            finally
            {
                this.slotLock.ExitWriteLock();
            }

            return true;
        }

        public bool Release(SlotRange range)
        {
            this.slotLock.EnterWriteLock();
            try
            {
                int[] reservedSlots;
                // A range that was never reserved, or was already released, returns false, and its
                // Numbers are left as they are.
                if (!slotsByRange.TryGetValue(range, out reservedSlots)) return false;

                foreach (int slot in reservedSlots)
                {
                    rangesBySlot.Remove(slot);
                }

                slotsByRange.Remove(range);
                range.Numbers = Enumerable.Empty<int>();
            }
            finally
            {
                this.slotLock.ExitWriteLock();
            }

            return true;
        }

        public void ReleaseAll()
        {
            // Release slot ranges
            slotLock.EnterWriteLock();
            try
            {
                // Only the two maps are cleared; each range's Numbers property keeps its last
                // value.
                rangesBySlot.Clear();
                slotsByRange.Clear();
            }
            finally
            {
                slotLock.ExitWriteLock();
            }
        }

        public int[] GetSlots(SlotRange range)
        {
            // Get the reserved slots
            this.slotLock.EnterReadLock();
            try
            {
                int[] reservedSlots;
                // Returns the stored array itself, not a copy, or null for a range with no
                // reservation.
                return slotsByRange.TryGetValue(range, out reservedSlots) ? reservedSlots : null;
            }
            finally
            {
                this.slotLock.ExitReadLock();
            }
        }
    }
}
