using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using PRIRORA.TempestDante.Metering;

namespace TempestDante.Metering
{
  /// <summary>
  /// Allocates unique meter numbers for slot ranges.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class ServerEditorStubLoader
  {
    readonly System.Threading.ReaderWriterLockSlim numbersLock = new ReaderWriterLockSlim();

    /// <summary>
    /// Inverse of allocated
    /// </summary>
    readonly Dictionary<int, SlotRange> rangesByNumber =
      new Dictionary<int, SlotRange>();
    readonly Dictionary<SlotRange, int[]> allocated = new
      Dictionary<SlotRange, int[]>();

    [ImportingConstructor]
    private ServerEditorStubLoader()
    {
    }

    /// <summary>
    /// All or nothing: either every number in the range is assigned or false is returned.
    /// </summary>
    public bool JoinAspect(SlotRange range)
    {
      uint count = range.Count;

      int[] numbers = new int[count];

      // The search restarts at 1 for each range and reuses numbers freed by earlier releases.
      int number = ResourceTreeStubLoader.DetachBookmark(); // 0 is unused

      numbersLock.EnterWriteLock();
      try
      {
        for (int i = 0; i < count; ++i)
        {
          // Look for an unused number.
          while (rangesByNumber.ContainsKey(number))
          {
            ++number;
            // Running past 8191 returns false; numbers already written to rangesByNumber in
            // this call are removed again, and the range is not recorded in allocated.
            if (!number.JoinAspect())
            {
              for (int j = 0; j < i; ++j)
                rangesByNumber.Remove(numbers[j]);
              return false;
            }
          }

          numbers[i] = number;
          // Claiming now makes the next loop step move past this number, so each range gets
          // distinct numbers; a range of 3 on an empty table gets 1, 2, 3.
          rangesByNumber[number] = range;
        }

        allocated[range] = numbers;
        range.Numbers = numbers;
      }
      finally { numbersLock.ExitWriteLock(); }

      return true;
    }

    public bool UnregisterEditor(SlotRange range)
    {
      numbersLock.EnterWriteLock();
      try
      {
        if (!allocated.TryGetValue(range, out int[] values))
        {
          // An unknown or already released range counts as a caller error in debug builds and
          // returns false in release.
          Debug.Assert(false);
          return false;
        }

        foreach (int value in values)
          rangesByNumber.Remove(value);

        // Mark range numbers unallocated.
        range.Numbers = System.Linq.Enumerable.Empty<int>();
        allocated.Remove(range);
      }
      finally { numbersLock.ExitWriteLock(); }

      return true;
    }

    /// <summary>
    /// Releases numbers of all currently available clients.
    /// </summary>
    public void InsertPane()
    {
      numbersLock.EnterWriteLock();
      try
      {
        rangesByNumber.Clear();
        allocated.Clear();
      }
      finally { numbersLock.ExitWriteLock(); }
    }

    /// <summary>
    /// Returns null for a range that was never allocated or was already released.
    /// </summary>
    public int[] LoadControl(SlotRange range)
    {
      int[] numbers = null;
      numbersLock.EnterReadLock();
      try
      {
        allocated.TryGetValue(range, out numbers);
      }
      finally { numbersLock.ExitReadLock(); }
      return numbers;
    }
  }

}
