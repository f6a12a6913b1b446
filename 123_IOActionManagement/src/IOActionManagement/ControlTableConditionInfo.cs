/*
 * Fires every registered timecode input action whose timecode matches each incoming timecode.
 * Adding or removing an action refreshes a snapshot of the sorted actions, attaches or detaches
 * OrderWindow as the timecode port listener, and clears the cached groups. OrderWindow keeps a
 * previous and a next group, each a run of adjacent actions sharing one timecode. A timecode that
 * lands on either group fires it and slides the window without a full scan, while a jump beyond
 * the window scans the whole snapshot and rebuilds both groups through LocateGroups. Matches are
 * collected under syncRoot and fired after it is released.
 */
using System.Linq;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using System.Collections.Generic;
using System;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;
namespace IOActionManagement
{
	internal sealed class ControlTableConditionInfo : PageOptionsConditionInfo<TimecodeInputAction>
	{
		/// <summary>
		/// Last fired group, or the nearest run at or below the last located timecode; null when
		/// unknown or before the start.
		/// </summary>
		private TimecodeGroup previousGroup;
		/// <summary>
		/// Nearest run above the last handled timecode; null when unknown or past the end of the
		/// list.
		/// </summary>
		private TimecodeGroup nextGroup;
		/// <summary>
		/// Snapshot of the sorted Actions, replaced rather than mutated; the group search assumes
		/// equal timecodes sit next to each other in it.
		/// </summary>
		private List<TimecodeInputAction> timecodeActions = new List<TimecodeInputAction>();
		private readonly object syncRoot = new object();
		private static readonly Lazy<ControlTableConditionInfo> instance = new Lazy<ControlTableConditionInfo>(() => { return new ControlTableConditionInfo(); });
		public static ControlTableConditionInfo SaveStore
		{
			get
			{
				return instance.Value;
			}
		}


		public ControlTableConditionInfo()
		{
		}


		protected override void OnActionAdded(TimecodeInputAction timecodeInputAction)
		{
			if (timecodeInputAction == null)
			{
				throw new ArgumentNullException("timecodeInputAction");
			}
			lock (this.syncRoot)
			{
				this.timecodeActions = new List<TimecodeInputAction>(Actions);
			}
			Singleton<TimecodePortManager>.Instance.AttachInputActionListener(OrderWindow);
			// Clearing the groups sends the next timecode through the full-scan branch, since
			// indexes into the old snapshot no longer apply.
			ResetGroups();
		}


		protected override void OnActionRemoved(TimecodeInputAction timecodeInputAction)
		{
			bool isEmpty;
			lock (this.syncRoot)
			{
				this.timecodeActions = new List<TimecodeInputAction>(Actions);
				isEmpty = (this.timecodeActions.Count == 0);
			}
			// The listener is detached only once no timecode actions remain.
			if (isEmpty)
			{
				Singleton<TimecodePortManager>.Instance.DetachInputActionListener(OrderWindow);
			}
			ResetGroups();
		}


		private class TimecodeGroup
		{


			public TimecodeGroup(int lower, int count, Timecode data)
			{
				Lower = lower;
				Count = count;
				// Upper is the last index of the run: lower 2 with count 3 gives 4.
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


			private int lower;
			private int upper;
			private int count;
			private Timecode data;
		}


		public void OrderWindow(object sender, TimecodeInputEventArgs input)
		{
			if (input == null || input.Data == null)
			{
				throw new ArgumentNullException("input");
			}
			Timecode timecode = input.Data as Timecode;
			List<TimecodeInputAction> actionsToFire = null;
			lock (this.syncRoot)
			{
				// With no actions or a payload that is not a Timecode, nothing fires and the
				// groups stay as they are.
				if (this.timecodeActions.Count == 0 || timecode == null)
				{
					return;
				}
				if (this.nextGroup != null && timecode == this.nextGroup.Data)
				{
					// Stepping forward onto the next group fires its range, makes it the previous
					// group and finds the run starting just after its Upper, or null at the end of
					// the list.
					actionsToFire = this.timecodeActions.GetRange(this.nextGroup.Lower, this.nextGroup.Count);
					this.previousGroup = this.nextGroup;
					int nextIndex = this.nextGroup.Upper + 1;
					this.nextGroup = ((nextIndex < this.timecodeActions.Count) ? this.FindGroupForward(nextIndex, (Timecode)this.timecodeActions.ElementAt(nextIndex).Data) : null);
				}
				else if (this.previousGroup != null && timecode == this.previousGroup.Data)
				{
					// Stepping back onto the previous group mirrors the forward case, searching
					// backward from the index before its Lower.
					actionsToFire = this.timecodeActions.GetRange(this.previousGroup.Lower, this.previousGroup.Count);
					this.nextGroup = this.previousGroup;
					int previousIndex = this.previousGroup.Lower - 1;
					this.previousGroup = ((previousIndex >= 0) ? this.FindGroupBackward(previousIndex, (Timecode)this.timecodeActions.ElementAt(previousIndex).Data) : null);
				}
				else if ((this.nextGroup != null && timecode > this.nextGroup.Data) || (this.previousGroup != null && timecode < this.previousGroup.Data) || (this.previousGroup == null && this.nextGroup == null))
				{
					// A jump past the window, or no window yet, scans the whole snapshot and
					// rebuilds both groups; a timecode strictly between the two groups matches no
					// branch and fires nothing.
					actionsToFire = this.timecodeActions.FindAll(action => (Timecode)action.Data == timecode).ToList<TimecodeInputAction>();
					this.LocateGroups(timecode);
				}
			}
			if (actionsToFire != null && actionsToFire.Count > 0)
			{
				// Fired outside the lock so action handlers do not run while syncRoot is held.
				ControlTableConditionInfo.FireActions(actionsToFire, input);
			}
		}


		/// <summary>
		/// Example: timecodes [A, A, B, C] with A &lt; B &lt; C and input B. The loop stops at
		/// index 3 (C &gt; B), previous becomes the run ending at index 2 (Lower 2, Count 1) and
		/// next the run at index 3 (Lower 3, Count 1). An input below A or above C sets only one
		/// side and nulls the other.
		/// </summary>
		private void LocateGroups(Timecode timecode)
		{
			lock (this.syncRoot)
			{
				Timecode first = (Timecode)this.timecodeActions[0].Data;
				Timecode last = (Timecode)this.timecodeActions[this.timecodeActions.Count - 1].Data;
				if (timecode < first)
				{
					this.previousGroup = null;
					this.nextGroup = this.FindGroupForward(0, first);
					return;
				}
				if (timecode > last)
				{
					this.nextGroup = null;
					this.previousGroup = this.FindGroupBackward(this.timecodeActions.Count - 1, last);
					return;
				}
				for (int index = 0; index < this.timecodeActions.Count; index++)
				{
					Timecode current = (Timecode)this.timecodeActions[index].Data;
					if (current > timecode)
					{
						Timecode previous = (Timecode)this.timecodeActions[index - 1].Data;
						this.previousGroup = ((index != 0) ? this.FindGroupBackward(index - 1, previous) : null);
						this.nextGroup = this.FindGroupForward(index, current);
						break;
					}
				}
			}
		}


		/// <summary>
		/// Walks forward while timecodes match; starting at 0 on [A, A, B] with A stops at index 2,
		/// giving Lower 0 and Count 2.
		/// </summary>
		private TimecodeGroup FindGroupForward(int startIndex, Timecode timecode)
		{
			int index = startIndex;
			lock (this.syncRoot)
			{
				while (index < this.timecodeActions.Count && (Timecode)this.timecodeActions[index].Data == timecode)
				{
					index++;
				}
			}
			return new ControlTableConditionInfo.TimecodeGroup(startIndex, index - startIndex, timecode);
		}


		/// <summary>
		/// Walks backward while timecodes match; ending at 1 on [A, A, B] with A stops at -1,
		/// giving Lower 0 and Count 2.
		/// </summary>
		private TimecodeGroup FindGroupBackward(int endIndex, Timecode timecode)
		{
			int index = endIndex;
			lock (this.syncRoot)
			{
				while (index >= 0 && (Timecode)this.timecodeActions[index].Data == timecode)
				{
					index--;
				}
			}
			return new ControlTableConditionInfo.TimecodeGroup(index + 1, endIndex - index, timecode);
		}


		private void ResetGroups()
		{
			lock (syncRoot)
			{
				this.previousGroup = null;
				this.nextGroup = null;
			}
		}


		private static void FireActions(List<TimecodeInputAction> actions, TimecodeInputEventArgs input)
		{
			if (actions == null || actions.Count == 0)
			{
				return;
			}
			// Null entries in the list are skipped.
			foreach (TimecodeInputAction action in from candidate in actions
where candidate != null
select candidate)
			{
				action.Fire(input);
			}
		}
	}
}
