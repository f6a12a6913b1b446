using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
    //! Provides access to the meter individual slot numbers assigned to given contiguous slot range.
    internal sealed class SlotNumberMap
    {
        #region Fields
        private readonly ReaderWriterLockSlim syncLock = 
            new ReaderWriterLockSlim();
        private readonly Dictionary< int, SlotRange > rangesBySlot = new Dictionary< int, SlotRange >();
        private readonly Dictionary< SlotRange, int[] > numbersByRange = new Dictionary< SlotRange, int[] >();
        #endregion

        #region Construction


        //! A SlotNumberMap instance maintains a map of used meter slot numbers and a
        //!  mapping of each meter slot number to an instance of SlotRange.
        public SlotNumberMap()
        {
        }
        #endregion

        #region Internal methods
        //! Assigns free slot numbers to the specified <see cref="SlotRange"/>.
        //!  Returns false if not enough free slots remain.
        public bool Allocate(SlotRange range)
        {
            uint count = range.Count;
            // A count of zero gives an empty array, and the range is still recorded.
            int[] numbers = new int[count];

            // Every call searches upward from slot 1, so freed gaps are reused first. For example,
            // with slots 1-3 taken, a range of count 2 gets slots 4 and 5.
            int slot = SlotRangeExtensions.FirstSlot();
            syncLock.EnterWriteLock();
            try
            {
                for (int i = 0; i < count; i++)
                {
                    while (rangesBySlot.ContainsKey(slot))
                    {
                        // Stepping past 8191 means no free slot is left, so false is returned.
                        if (!(++slot).IsValidSlot())
                        {
                            for (int j = 0; j < i; j++)
                            {
                                rangesBySlot.Remove(numbers[j]);
                            }
                            return false;
                        }
                    }
                    numbers[i] = slot;
                    rangesBySlot[slot] = range;
                }
                numbersByRange[range] = numbers;
                // The range keeps the same array that is stored in numbersByRange, and GetNumbers
                // returns that array too.
                range.Numbers = numbers;
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
            return true;
        }

        //! Frees the slot numbers assigned to the specified range.
        public bool Release(SlotRange range)
        {
            syncLock.EnterWriteLock();
            try
            {
                int[] numbers;
                // A range that was never allocated returns false and is left untouched.
                if (!numbersByRange.TryGetValue(range, out numbers))
                {
                    return false;
                }
                foreach (int number in numbers)
                {
                    rangesBySlot.Remove(number);
                }
                numbersByRange.Remove(range);
                // The range is left holding an empty sequence, so its numbers are not read as
                // still assigned.
                range.Numbers = Enumerable.Empty<int>();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
            return true;
        }

        //! Clears the two maps backing this instance.
        public void Clear()
        {
            syncLock.EnterWriteLock();
            try
            {
                rangesBySlot.Clear();
                numbersByRange.Clear();
            }
            finally
            {
                syncLock.ExitWriteLock();
            }
        }

        //! Returns a reference to an internal array that contains the slot numbers
        //!  assigned to the specified range, or null.
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate",
            Justification="<Pending>")]
        public int[] GetNumbers(SlotRange range)
        {
            // A read lock lets lookups run concurrently but waits while Allocate, Release or Clear
            // holds the write lock.
            this.syncLock.EnterReadLock();
            try
            {
                int[] numbers;
                return numbersByRange.TryGetValue(range, out numbers) ? numbers : null;
            }
            finally
            {
                this.syncLock.ExitReadLock();
            }
        }
        #endregion
    } // SlotNumberMap

} // TempestDante.Metering
