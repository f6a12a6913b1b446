/*
 * Hands out slot numbers to slot ranges and keeps two maps, number to owning range and range to
 * its numbers, in step under one reader-writer lock. TryAllocate picks the lowest free numbers
 * starting at 1, TryRelease gives them back, and GetNumbers reads under the shared lock. A range's
 * Numbers property is set on success and reset to empty on release.
 */
using PRIRORA.TempestDante.Metering;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TempestDante.Metering
{
    // Threadsafe
    internal sealed class SlotNumberRegistry
    {
        private readonly ReaderWriterLockSlim sync =
            new ReaderWriterLockSlim();

        // Do not access outside the lock for the data structure.
        private readonly Dictionary<int, SlotRange> rangesByNumber = new Dictionary<int, SlotRange>();

        // Do not access outside the lock for the data structure.
        private readonly Dictionary<SlotRange, int[]> numbersByRange = new Dictionary<SlotRange, int[]>();

        /// <summary>
        /// Numbers need not be contiguous: with 1 and 2 owned, a range of Count 3 gets 3, 4 and 5,
        /// and with only 2 owned it gets 1, 3 and 4. A Count of zero stores an empty array and
        /// succeeds.
        /// </summary>
        public bool TryAllocate(SlotRange range)
        {
            var length = range.Count;
            var slotNumbers = new int[length];

            // Kept across loop iterations, so each slot resumes the scan where the last one
            // stopped; the number just stored is itself skipped on the next pass.
            int number = SlotNumbers.FirstNumber();

            sync.EnterWriteLock();
            try
            {
                for (var index = 0; index < length; ++index)
                {
                    // Skips numbers already owned; running past Max returns false and frees the
                    // numbers assigned earlier in this call from rangesByNumber.
                    while (rangesByNumber.ContainsKey(number))
                    {
                        ++number;
                        if (!SlotNumbers.IsValid(number))
                        {
                            for (var taken = 0; taken < index; ++taken)
                                rangesByNumber.Remove(slotNumbers[taken]);
                            return false;
                        }
                    }
                    slotNumbers[index] = number;
                    rangesByNumber[number] = range;
                }
                // Only reached once every slot has a number, so a failed call leaves
                // numbersByRange and range.Numbers untouched.
                numbersByRange[range] = slotNumbers;
                range.Numbers = slotNumbers;
            }
            finally
            {
                sync.ExitWriteLock();
            }
            return true;
        }

        public bool TryRelease(SlotRange range)
        {
            sync.EnterWriteLock();
            try
            {
                // A range never allocated, or already released, returns false with no change.
                if (!numbersByRange.TryGetValue(range, out var numbers))
                    return false;

                foreach (var number in numbers)
                    rangesByNumber.Remove(number);
                numbersByRange.Remove(range);

                range.Numbers = Enumerable.Empty<int>();
            }
            finally
            {
                sync.ExitWriteLock();
            }
            return true;
        }

        public void Clear()
        {
            sync.EnterWriteLock();
            try
            {
                rangesByNumber.Clear();
                numbersByRange.Clear();
            }
            finally
            {
                sync.ExitWriteLock();
            }
        }

        public int[] GetNumbers(SlotRange range)
        {
            sync.EnterReadLock();
            try
            {
                return numbersByRange.TryGetValue(range, out var numbers) ? numbers : null;
            }
            finally
            {
                sync.ExitReadLock();
            }
        }
    }
}
