/*
 * Assigns unique slot numbers to SlotRange objects and keeps a two-way map between numbers and
 * ranges, all guarded by one reader-writer lock. AttachWindow takes Count free numbers by
 * searching upward past numbers already in use. It records them in both maps and in the range's
 * Numbers. CopyBuilder releases one range's numbers, RegisterTreeNode drops every assignment, and
 * OpenCondition reads a range's numbers under a read lock.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering;

internal sealed class FileEditorToolbarProvider
{
	private readonly ReaderWriterLockSlim lockCache = new ReaderWriterLockSlim();

	private readonly Dictionary<int, SlotRange> rangesByNumber = new Dictionary<int, SlotRange>();

	private readonly Dictionary<SlotRange, int[]> numbersByRange = new Dictionary<SlotRange, int[]>();

	public bool AttachWindow(SlotRange slotRange)
	{
		// Each call restarts the search at the first candidate, so freed low numbers are reused;
		// with 1 and 2 taken, a range of Count 2 receives 3 and 4.
		uint count = slotRange.Count;
		int[] array = new int[count];
		int num = StreamListToolbarProvider.ShowNetwork();
		lockCache.EnterWriteLock();
		try
		{
			for (int i = 0; i < count; i++)
			{
				while (rangesByNumber.ContainsKey(num))
				{
					num++;
					// The search ends once the number passes the top of the valid slot range. In
					// that case numbersByRange and the range's Numbers are left untouched.
					if (!num.AttachWindow())
					{
						// Numbers already assigned in this call are removed from rangesByNumber when
						// allocation fails here.
						for (int j = 0; j < i; j++)
						{
							rangesByNumber.Remove(array[j]);
						}
						return false;
					}
				}
				array[i] = num;
				rangesByNumber[num] = slotRange;
			}
			numbersByRange[slotRange] = array;
			slotRange.Numbers = array;
		}
		finally
		{
			lockCache.ExitWriteLock();
		}
		return true;
	}

	public bool CopyBuilder(SlotRange range)
	{
		lockCache.EnterWriteLock();
		try
		{
			if (!numbersByRange.TryGetValue(range, out var value))
			{
				return false;
			}
			int[] array = value;
			foreach (int key in array)
			{
				rangesByNumber.Remove(key);
			}
			numbersByRange.Remove(range);
			range.Numbers = Enumerable.Empty<int>();
			return true;
		}
		finally
		{
			lockCache.ExitWriteLock();
		}
	}

	public void RegisterTreeNode()
	{
		lockCache.EnterWriteLock();
		try
		{
			rangesByNumber.Clear();
			numbersByRange.Clear();
		}
		finally
		{
			lockCache.ExitWriteLock();
		}
	}

	public int[] OpenCondition(SlotRange range)
	{
		lockCache.EnterReadLock();
		try
		{
			if (!numbersByRange.TryGetValue(range, out var value))
			{
				return null;
			}
			return value;
		}
		finally
		{
			lockCache.ExitReadLock();
		}
	}
}
