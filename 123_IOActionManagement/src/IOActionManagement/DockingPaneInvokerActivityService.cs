/*
 * Fires timecode-triggered input actions when a timecode arrives from the port manager. The
 * registration hooks refresh a private snapshot of the registered actions and attach or detach
 * PublishContext as a listener. Rather than scan every action on each call, PublishContext caches
 * nextRange and previousRange, two runs of adjacent equal-timecode actions around the last
 * position. It steps them on a hit and rebuilds them through UpdateRanges on a jump. All of this
 * state is guarded by syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
  internal sealed class DockingPaneInvokerActivityService
      : FunctionProviderActivityService<TimecodeInputAction>
    {
        private TimecodeRange previousRange;
        private TimecodeRange nextRange;
        /// <summary>
        /// Copy of RegisteredActions taken under syncRoot. Range indexes point into this list, so
        /// each replacement is followed by ResetRanges.
        /// </summary>
        private List<TimecodeInputAction> sortedActions = new List<TimecodeInputAction>();
        private readonly object syncRoot = new object();
        private static readonly Lazy<DockingPaneInvokerActivityService>
	    instance = new Lazy<DockingPaneInvokerActivityService>(
		() => new DockingPaneInvokerActivityService()
		);

        public static DockingPaneInvokerActivityService PublishDialog =>
		instance.Value;

        public DockingPaneInvokerActivityService()
        {

        }

        protected override void OnActionRegistered(TimecodeInputAction timecodeInputAction)
        {
	    if (timecodeInputAction == null)
		throw new ArgumentNullException(nameof(timecodeInputAction));

	    lock (syncRoot)
	    {
		sortedActions = new List<TimecodeInputAction>(RegisteredActions);
	    }
	    // The listener is attached on each registration but detached only once the last action is
	    // gone.
	    Singleton<TimecodePortManager>.Instance.AttachInputActionListener(PublishContext);

	    ResetRanges();
        }

        protected override void OnActionUnregistered(TimecodeInputAction timecodeInputAction)
        {
	    bool isEmpty;

	    lock (syncRoot)
	    {
		sortedActions = new List<TimecodeInputAction>(RegisteredActions);
		isEmpty = sortedActions.Count == 0;
	    }

	    if (isEmpty)
	    {
		Singleton<TimecodePortManager>.Instance.DetachInputActionListener(PublishContext);
	    }

	    ResetRanges();
        }

        private void ResetRanges()
        {
	    lock (syncRoot)
	    {
		previousRange = null;
		nextRange = null;
	    }
        }

        public void PublishContext(object sender, TimecodeInputEventArgs input)
        {
	    TimecodeMatcher matcher = new TimecodeMatcher();

	    if (input == null || input.Data == null)
		throw new ArgumentNullException(nameof(input));

	    matcher.Target = input.Data as Timecode;
	    List<TimecodeInputAction> tmp = null;

	    lock (syncRoot)
	    {
		// Returns early when nothing is registered, or when Data is not a Timecode and the as-cast
		// leaves Target at its default.
		if (sortedActions.Count == 0 || matcher.Target == default(Timecode))
		    return;

		// Forward hit: fire the run, make it previousRange, and scan the next run from Upper + 1,
		// or set none past the end. With timecodes [10,10,20,30], a hit on the run at index 2
		// moves nextRange to index 3.
		if (nextRange != null && matcher.Target == nextRange.Data)
		{
		    tmp = sortedActions.GetRange(nextRange.Lower, nextRange.Count);
		    previousRange = nextRange;

		    int nextLower = nextRange.Upper + 1;
		    nextRange = nextLower < sortedActions.Count

			? FindRangeForward(
			    nextLower,
			    (Timecode)(sortedActions.ElementAt(nextLower) as TimecodeInputAction).Data)

			: null;
		}

		else if (previousRange != null && matcher.Target == previousRange.Data)
		{
		    // Backward hit mirrors the forward case: the fired run becomes nextRange, and the run
		    // ending just below Lower becomes previousRange.
		    tmp = sortedActions.GetRange(previousRange.Lower, previousRange.Count);
		    nextRange = previousRange;

		    int nextUpper = previousRange.Lower - 1;
		    previousRange = nextUpper >= 0

			? FindRangeBackward(
			    nextUpper,
			    (Timecode)(sortedActions.ElementAt(nextUpper) as TimecodeInputAction).Data)

			: null;
		}

		else if (nextRange != null && matcher.Target > nextRange.Data
		    || previousRange != null && matcher.Target < previousRange.Data
		    || previousRange == null && nextRange == null)

		{
		    // Reached on a jump past nextRange, a jump before previousRange, or an empty cache. A
		    // target strictly between the cached runs leaves tmp null and fires nothing.
		    tmp = sortedActions.FindAll(matcher.Matches).ToList();
		    UpdateRanges(matcher.Target);
		}
	    }

	    // Firing happens after the lock is released, so Fire calls do not run while syncRoot is
	    // held.
	    if (tmp != null && tmp.Count > 0)
		FireActions(tmp, input);
        }

        /// <summary>
        /// Below the first timecode only nextRange is set, and above the last only previousRange.
        /// Otherwise the first index i with a later timecode splits the runs: with [10,10,20,30]
        /// and target 20, i is 3, previousRange covers index 2 and nextRange covers index 3. If no
        /// timecode is later, both ranges keep their values.
        /// </summary>
        private void UpdateRanges(Timecode target)
        {
	    lock (syncRoot)
	    {
		Timecode first = (Timecode)(sortedActions[0] as TimecodeInputAction).Data;
		Timecode last = (Timecode)(sortedActions[sortedActions.Count - 1] as TimecodeInputAction).Data;

		if (target < first)
		{
		    previousRange = null;
		    nextRange = FindRangeForward(0, first);
		}

		else if (target > last)
		{
		    nextRange = null;
		    previousRange = FindRangeBackward(sortedActions.Count - 1, last);
		}

		else
		{
		    for (int i = 0; i < sortedActions.Count; i++)
		    {
			Timecode timecode = (Timecode)(sortedActions[i] as TimecodeInputAction).Data;

			if (timecode > target)
			{
			    Timecode previous = (Timecode)(sortedActions[i - 1] as TimecodeInputAction).Data;

			    previousRange = i != 0
				? FindRangeBackward(i - 1, previous)
				: null;

			    nextRange = FindRangeForward(i, timecode);
			    break;
			}
		    }
		}
	    }
        }

        /// <summary>
        /// Counts consecutive equal timecodes upward from startIndex. With [10,10,20,30], start 0
        /// and data 10 gives Lower 0, Count 2.
        /// </summary>
        private TimecodeRange FindRangeForward(int startIndex, Timecode data)
        {
	    int nextIndex = startIndex;

	    lock (syncRoot)

		for (; nextIndex < sortedActions.Count
		    && (Timecode)(sortedActions[nextIndex] as TimecodeInputAction).Data == data;
		    nextIndex++);
	    
            return new TimecodeRange(startIndex, nextIndex - startIndex, data);
        }

        /// <summary>
        /// Walks down while timecodes equal data, so Lower lands one above the first mismatch. With
        /// [10,10,20,30], start 1 and data 10 stops at -1, giving Lower 0, Count 2.
        /// </summary>
        private TimecodeRange FindRangeBackward(int startIndex, Timecode data)
        {
	    int previousIndex = startIndex;

	    lock (syncRoot)

		for (; previousIndex >= 0
		    && (Timecode)(sortedActions[previousIndex] as TimecodeInputAction).Data == data;
		    previousIndex--);

	    return new TimecodeRange(previousIndex + 1, startIndex - previousIndex, data);
        }

        private static void FireActions(List<TimecodeInputAction> actions, TimecodeInputEventArgs input)
        {
	    if (actions == null || actions.Count == 0)
		return;
	    
	    foreach (TimecodeInputAction inputAction in actions.Where(t => t != null))
		    inputAction.Fire(input);
        }

        /// <summary>
        /// Inclusive index span into the snapshot, where Upper is Lower + Count - 1.
        /// </summary>
        private class TimecodeRange
        {
	    private int lower;
	    private int upper;
	    private int count;
	    private Timecode data;

	    public TimecodeRange(int lower, int count, Timecode data)
	    {
		Lower = lower;
		Count = count;
		Upper = lower + count - 1;
		Data = data;
	    }

            public int Lower
	    {
		get
		{
		    return lower;
		}
		private set
		{
		    lower = value;
		}
	    }
		

            public int Upper
	    {
		get
		{
		    return upper;
		}
		private set
		{
		    upper = value;
		}
	    }

            public int Count
	    {
		get
		{
		    return count;
		}
		private set
		{
		    count = value;
		}
	    }
		
            public Timecode Data
	    {
		get
		{
		    return data;
		}
		private set
		{
		    data = value;
		}
	    }
        }

        private sealed class TimecodeMatcher
        {
	    public Timecode Target;

	    public TimecodeMatcher()
	    {
	    }

	    internal bool Matches(TimecodeInputAction action)
		=> (Timecode)action.Data == this.Target;
        }
   }
}
