/*
 * Hands out slot numbers to SlotRange objects first-fit, scanning upward from slot 1 and skipping
 * numbers another range owns. Two dictionaries behind a reader-writer lock hold both directions:
 * slot to owning range, and range to its allocated array, which is also stored in range.Numbers.
 * Release undoes one range, while Clear drops every mapping but leaves each range's Numbers
 * untouched.
 */
namespace TempestDante.Metering {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using global::PRIRORA.TempestDante.Metering;

    internal sealed class SlotNumberAllocator {

        readonly ReaderWriterLockSlim sync = new ReaderWriterLockSlim();

        readonly Dictionary<Int32, SlotRange> rangesBySlot = new Dictionary<Int32, SlotRange>();

        readonly Dictionary<SlotRange, Int32[]> slotsByRange = new Dictionary<SlotRange, Int32[]>();

        public SlotNumberAllocator() {}

        public Boolean Allocate(

            SlotRange range

        ) {

            // A count of 0 gives an empty array and still succeeds.
            UInt32 count = range.Count;

            Int32[] slots = new Int32[count];

            // The scan restarts at 1 on every call and moves only upward, so a range's numbers
            // ascend but may have gaps: with slots 1 and 3 taken, a count of 2 gets 2 and then 4,
            // because 2 is recorded before the next search begins.
            Int32 slot = SlotNumbers.GetFirst();

            sync.EnterWriteLock();

            try {

                for (Int32 index = 0; index < count; ++index) {

                    while (rangesBySlot.ContainsKey(slot)) {

                        slot++;

                        // Stops once the scan passes Maximum (0x1FFF); slots already written to
                        // rangesBySlot for this range are removed again and the range gets no
                        // Numbers.
                        if (slot.IsValidSlot() == false) {

                            for (Int32 taken = 0; taken < index; ++taken) {

                                rangesBySlot.Remove(slots[taken]);
                            }

                            // The finally block still releases the write lock on this early
                            // return.
                            return false;
                        }
                    }

                    slots[index] = slot;

                    rangesBySlot[slot] = range;
                }

                slotsByRange[range] = slots;

                range.Numbers = slots;
            }
            finally {

                sync.ExitWriteLock();
            }

            return true;
        }

        public Boolean Release(

            SlotRange range

        ) {

            sync.EnterWriteLock();

            try {

                if (slotsByRange.TryGetValue(range, out Int32[] slots) == false) {

                    return false;
                }

                foreach (Int32 entry in slots) {

                    rangesBySlot.Remove(entry);
                }

                slotsByRange.Remove(range);

                // An empty sequence rather than null is left on a released range.
                range.Numbers = Enumerable.Empty<Int32>();
            }
            finally {

                sync.ExitWriteLock();
            }

            return true;
        }

        public void Clear() {

            sync.EnterWriteLock();

            try {

                rangesBySlot.Clear();

                slotsByRange.Clear();
            }
            finally {

                sync.ExitWriteLock();
            }
        }

        public Int32[] GetSlots(

            SlotRange range

        ) {

            sync.EnterReadLock();

            try {

                // Returns the same array stored in range.Numbers, or null when the range holds no
                // allocation.
                return slotsByRange.TryGetValue(range, out Int32[] slots) ? slots : null;
            }
            finally {

                sync.ExitReadLock();
            }
        }
    }
}
