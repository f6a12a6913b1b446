/*
 * Hands out unique slot numbers to slot ranges and keeps two maps in step: each number to the
 * range that owns it, and each range to its number array. One reader-writer lock guards both maps.
 * Allocate claims the lowest free numbers upward from First, which need not be contiguous, and
 * writes them to the range. Release gives them back, and Clear drops every mapping but leaves each
 * range's Numbers as it was.
 */
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.TempestDante.Metering
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SlotAllocator
    {
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();
        private readonly Dictionary<int, SlotRange> rangesByNumber = new Dictionary<int, SlotRange>();
        private readonly Dictionary<SlotRange, int[]> numbersByRange = new Dictionary<SlotRange, int[]>();

        [ImportingConstructor]
        internal SlotAllocator() { }

        /// <summary>
        /// Takes each free number upward from 1 until Count are held. For example, with 1 and 3
        /// already taken and Count 2, the range gets 2 and 4.
        /// </summary>
        public bool Allocate(SlotRange range)
        {
            uint count = range.Count;
            int[] numbers = new int[(int)count];
            int number = SlotNumbers.First();
            rwLock.EnterWriteLock();
            try
            {
                int i = 0;
                while (i < count)
                {
                    // The inner loop needs no increment, because the number it just claimed is now
                    // a key, so its test fails and the outer loop advances.
                    while (!rangesByNumber.ContainsKey(number))
                    {
                        numbers[i] = number;
                        rangesByNumber[number] = range;
                        i++;
                        if (i >= count)
                        {
                            numbersByRange[range] = numbers;
                            range.Numbers = numbers;
                            return true;
                        }
                    }
                    number++;
                    if (!number.IsValid())
                    {
                        // Running out of valid numbers returns false after giving back the slots
                        // already claimed here.
                        for (int j = 0; j < i; j++)
                        {
                            rangesByNumber.Remove(numbers[j]);
                        }
                        return false;
                    }
                }
                // This line runs only when Count is 0, since every other success returns inside
                // the loop.
                numbersByRange[range] = numbers;
                range.Numbers = numbers;
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
            return true;
        }

        /// <summary>
        /// Returns false for a range that holds no allocation. Otherwise it frees each number for
        /// reuse and leaves the range with an empty Numbers sequence.
        /// </summary>
        public bool Release(SlotRange range)
        {
            rwLock.EnterWriteLock();
            try
            {
                if (!numbersByRange.TryGetValue(range, out int[] numbers))
                {
                    return false;
                }
                foreach (int number in numbers)
                {
                    rangesByNumber.Remove(number);
                }
                numbersByRange.Remove(range);
                range.Numbers = Enumerable.Empty<int>();
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
            return true;
        }

        public void Clear()
        {
            rwLock.EnterWriteLock();
            try
            {
                rangesByNumber.Clear();
                numbersByRange.Clear();
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the stored array itself, or null when the range holds no allocation.
        /// </summary>
        public int[] GetNumbers(SlotRange range)
        {
            rwLock.EnterReadLock();
            try
            {
                return numbersByRange.TryGetValue(range, out int[] result) ? result : null;
            }
            finally
            {
                rwLock.ExitReadLock();
            }
        }
    }
}
