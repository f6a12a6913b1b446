/*
 * Gives each SlotRange as many distinct free slot numbers as it counts. It keeps two maps, one
 * from number to range and one from range to numbers, in step under a write lock. Allocate stores
 * the numbers in range.Numbers and Release resets them to empty.
 */
using PRIRORA.TempestDante.Metering;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TempestDante.Metering
{
    sealed class SlotNumberAllocator
    {
        readonly ReaderWriterLockSlim slotLock = new ReaderWriterLockSlim();
        readonly Dictionary<int, SlotRange> rangesByNumber = new Dictionary<int, SlotRange>();
        readonly Dictionary<SlotRange, int[]> numbersByRange = new Dictionary<SlotRange, int[]>();

        public SlotNumberAllocator() { }
        public bool Allocate(SlotRange range)
        {
            // A range with a count of zero gets an empty array and still succeeds.
            var count = range.Count;
            var numbers = new int[count];
            // Every call starts searching again from the first number, so gaps left by released
            // ranges are reused. For example, if 1 and 2 are taken, a range of two gets 3 and 4.
            var serial = SlotNumbers.First();

            slotLock.EnterWriteLock();
            try
            {
                for(int i = 0; i < count; i++)
                {
                    // Numbers already given to this same range are in the map too, so they are
                    // skipped and never repeated.
                    while(rangesByNumber.ContainsKey(serial))
                    {
                        serial++;
                        //overflow protection
                        if(!serial.IsValid())
                        {
                            // Running past Max undoes only the numbers taken in this call. Neither
                            // numbersByRange nor range.Numbers is touched.
                            for(int j = 0; j < i; j++) rangesByNumber.Remove(numbers[j]);
                            return false;
                        }
                    }

                    numbers[i] = serial;
                    rangesByNumber[serial] = range;
                }

                numbersByRange[range] = numbers;

                range.Numbers = numbers;
            }
            finally { slotLock.ExitWriteLock(); }

            return true;
        }

        public bool Release(SlotRange range)
        {
            slotLock.EnterWriteLock();
            try
            {
                // A range that was never allocated returns false.
                if(!numbersByRange.TryGetValue(range, out var numbers)) return false;
                foreach(var i in numbers) rangesByNumber.Remove(i);
                numbersByRange.Remove(range);
                range.Numbers = Enumerable.Empty<int>();
            }
            finally { slotLock.ExitWriteLock(); }

            return true;
        }

        public void Clear()
        {
            slotLock.EnterWriteLock();
            try
            {
                rangesByNumber.Clear();
                numbersByRange.Clear();
            }
            finally { slotLock.ExitWriteLock(); }
        }

        public int[] GetNumbers(SlotRange range)
        {
            slotLock.EnterReadLock();
            try
            {
                // The stored array is returned directly, or null if the range has none.
                return numbersByRange.TryGetValue(range, out var numbers) ? numbers : null;
            }
            finally { slotLock.ExitReadLock(); }
        }
    }
}
