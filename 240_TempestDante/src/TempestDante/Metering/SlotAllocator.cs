/*
 * Hands out meter slot numbers from 1 to 8191 to slot ranges, keeping two maps under one
 * reader-writer lock: slot number to owning range, and range to its assigned numbers. Allocate
 * takes the lowest free numbers, which need not be contiguous, and writes them into the range.
 * Release frees them and empties the range, which then pads itself back to zeros. Clear drops both
 * maps but leaves each range's own numbers as they are.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TempestDante.Metering
{
	/// <summary>
	/// Allocates meter slot numbers to slot ranges.
	/// </summary>
	internal sealed class SlotAllocator
	{
		readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim();
		readonly Dictionary<int, PRIRORA.TempestDante.Metering.SlotRange> slotOwners = new Dictionary<int, PRIRORA.TempestDante.Metering.SlotRange>();
		readonly Dictionary<PRIRORA.TempestDante.Metering.SlotRange, int[]> rangeSlots = new Dictionary<PRIRORA.TempestDante.Metering.SlotRange, int[]>();

		public SlotAllocator()
		{
		}
		
		public bool Allocate(PRIRORA.TempestDante.Metering.SlotRange range)
		{
			var slotCount = range.Count;
			var newSlotNumbers = new int[slotCount];

			var candidateSlot = SlotNumbers.FirstSlot();
			syncLock.EnterWriteLock();
			try
			{
				// For example, with slots 1 and 2 already owned, a range of Count 2 gets {3, 4}.
				for (int i = 0; i < slotCount; i++)
				{
					while (slotOwners.ContainsKey(candidateSlot))
					{
						candidateSlot += 1;
						// Returns false once the search passes the last slot, giving back the
						// slots taken so far for this range.
						if (!candidateSlot.IsValidSlot())
						{
							for (int taken = 0; taken < i; taken++)
								slotOwners.Remove(newSlotNumbers[taken]);
							return false;
						}
					}
					newSlotNumbers[i] = candidateSlot;
					slotOwners[candidateSlot] = range;
				}
				rangeSlots[range] = newSlotNumbers;
				// Setting Numbers raises the range's NumbersChanged event while the write lock is
				// still held.
				range.Numbers = newSlotNumbers;
			}
			finally
			{
				syncLock.ExitWriteLock();
			}
			return true;
		}

		public bool Release(PRIRORA.TempestDante.Metering.SlotRange range)
		{
			syncLock.EnterWriteLock();
			try
			{
				if (!rangeSlots.TryGetValue(range, out var slotNumbers))
					return false;

				foreach (var slot in slotNumbers)
					slotOwners.Remove(slot);
				rangeSlots.Remove(range);

				// An empty list makes the range pad to all zeros, so SlotUpdater skips every
				// position.
				range.Numbers = Enumerable.Empty<int>();
			}
			finally
			{
				syncLock.ExitWriteLock();
			}
			return true;
		}

		public void Clear()
		{
			syncLock.EnterWriteLock();
			try
			{
				slotOwners.Clear();
				rangeSlots.Clear();
			}
			finally
			{
				syncLock.ExitWriteLock();
			}
		}

		public int[] GetSlotNumbers(PRIRORA.TempestDante.Metering.SlotRange range)
		{
			syncLock.EnterReadLock();
			try
			{
				// The stored array itself is returned, so the caller shares it with the allocator.
				return rangeSlots.TryGetValue(range, out var result) ? result : null;
			}
			finally
			{
				syncLock.ExitReadLock();
			}
		}
	}
}
