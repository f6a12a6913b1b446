using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;

namespace PRIRORA.TempestDante.Metering
{
    /// <summary>
    /// Interface for a singleton type to attach <see cref="SlotRange"/> objects to
    /// and to allocate unique meter slots from a pool.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MeterSlotAllocator
    {
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();
        private readonly Dictionary<Int32, SlotRange> slotOwners = new Dictionary<Int32, SlotRange>();
        private readonly Dictionary<SlotRange, Int32[]> slotsByRange = new Dictionary<SlotRange, Int32[]>();


        [ImportingConstructor]
        private MeterSlotAllocator()
        {
        }


        /// <summary>
        /// Allocates a number of unique slots from the pool for a <see cref="SlotRange"/> object.
        /// </summary>
        /// <param name="slotRange">Dynamic unique number N is determined by the SlotRange@s Count property.</param>
        public Boolean Allocate(SlotRange slotRange)
        {
            // A Count of zero allocates nothing and still records an empty array for the range.
            var count = slotRange.Count;

            var numbers = new Int32[count];
            // The search restarts at slot 1 on every call and continues upward, so freed low slots
            // are reused first.
            var slotNumber = SlotNumbers.FirstValidSlotNumber();

            rwLock.EnterWriteLock();
            try
            {
                for (var index = 0; index < count; index++)
                {
                    while (slotOwners.ContainsKey(slotNumber))
                    {
                        slotNumber++;
                        // When the pool runs out, false is returned, and slots already claimed in
                        // this call are removed from slotOwners so they return to the pool.
                        if (!slotNumber.IsValidSlotNumber())
                        {
                            for (var claimed = 0; claimed < index; claimed++)
                            {
                                slotOwners.Remove(numbers[claimed]);
                            }
                            return false;
                        }
                    }

                    numbers[index] = slotNumber;
                    slotOwners[slotNumber] = slotRange;
                }

                slotsByRange[slotRange] = numbers;
                // Numbers is written inside the lock so the range and the allocator agree before
                // another thread can allocate.
                slotRange.Numbers = numbers;
            }
            finally
            {
                rwLock.ExitWriteLock();
            }

            return true;
        }


        public Boolean Release(SlotRange slotRange)
        {
            rwLock.EnterWriteLock();
            try
            {
                Int32[] numbers;
                if (!slotsByRange.TryGetValue(slotRange, out numbers))
                {
                    // A range that was never allocated, or was already released, gives false
                    // without changing anything.
                    return false;
                }

                foreach (var number in numbers)
                {
                    slotOwners.Remove(number);
                }

                slotsByRange.Remove(slotRange);
                // The range is left with an empty sequence, not null.
                slotRange.Numbers = Enumerable.Empty<Int32>();
            }
            finally
            {
                rwLock.ExitWriteLock();
            }

            return true;
        }


        /// <summary>
        /// Forgets every allocation without resetting the Numbers already set on SlotRange objects.
        /// </summary>
        public void Clear()
        {
            rwLock.EnterWriteLock();
            try
            {
                slotOwners.Clear();
                slotsByRange.Clear();
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }


        public Int32[] GetSlots(SlotRange slotRange)
        {
            rwLock.EnterReadLock();
            try
            {
                Int32[] numbers;
                // Returns the allocator's own array, not a copy, or null for an unknown range.
                return slotsByRange.TryGetValue(slotRange, out numbers) ? numbers : null;
            }
            finally
            {
                rwLock.ExitReadLock();
            }
        }
    }
}
