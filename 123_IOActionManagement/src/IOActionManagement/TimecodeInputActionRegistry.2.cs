/*
 * Fires timecode input actions whose Data matches incoming timecode, through a lazily created
 * singleton. Each add or remove copies the sorted Actions into timecodeActions, attaches
 * ProcessTimecodeInput to the TimecodePortManager singleton (detaching it once empty) and clears
 * the cached groups. Cached previous and next groups of adjacent equal-timecode actions let
 * timecode that steps one group forward or backward fire without a full search; other jumps search
 * and call UpdateGroups. syncRoot guards the list and groups, and actions fire after it is
 * released.
 */
namespace IOActionManagement {
	using System;
	using System.Linq;
	using PRIRORA.TalbeVik.InputActionLib;
	using PRIRORA.UtilsLib;
	using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.TimecodeLib;
using System.Collections.Generic;
	using PRIRORA.TalbeVik;

	/// <summary>
	/// <p>Class that implements input action host for InputTimecodeActions...and provides the features of a singleton.</p>
	/// <p>Registered actions are grouped by their timecode so that incoming timecode fires the matching group.</p>
	/// </summary>
	internal sealed class TimecodeInputActionRegistry : InputActionRegistry<TimecodeInputAction> {
		/// <summary>
		/// Index range of consecutive entries in timecodeActions that share one timecode; Upper is
		/// derived, e.g. Lower 3 and Count 2 give Upper 4.
		/// </summary>
		private class TimecodeGroup {
			private int lower;
			private int upper;
			private int count;
			private Timecode data;

			public TimecodeGroup(int lower, int count, Timecode data) {
				Lower = lower;
				Count = count;
				Upper = lower + count - 1;
				Data = data;
			}

			public int Lower {
				get { return lower; }
				private set { lower = value; }
			}

			public int Upper {
				get { return upper; }
				private set { upper = value; }
			}

			public int Count {
				get { return count; }
				private set { count = value; }
			}

			public Timecode Data {
				get { return data; }
				private set { data = value; }
			}
		}
		
		/// <summary>
		/// Cached groups on each side of the last handled timecode; when both are null the next
		/// input rebuilds them.
		/// </summary>
		private TimecodeGroup previousGroup;
		private TimecodeGroup nextGroup;
		private System.Collections.Generic.List<TimecodeInputAction> timecodeActions = new System.Collections.Generic.List<TimecodeInputAction>();
		private readonly object syncRoot = new object();
		
		private static readonly Lazy<TimecodeInputActionRegistry> instance = new Lazy<TimecodeInputActionRegistry>(() => new TimecodeInputActionRegistry());
		
		/// <summary>
		/// Returns the singleton instance of this class.
		/// </summary>
		public static TimecodeInputActionRegistry Instance {
			get {
				return instance.Value;
			}
		}

		protected override void OnActionAdded(TimecodeInputAction timecodeInputAction) {
			if (timecodeInputAction == null) {
				throw new ArgumentNullException("timecodeInputAction");
			}
			
			lock (syncRoot) {
				// Replaced with a fresh copy of the sorted Actions; cached group indices refer to
				// the old list, hence ResetGroups below.
				timecodeActions = new System.Collections.Generic.List<TimecodeInputAction>(Actions);
			}

			PRIRORA.UtilsLib.Singleton<TimecodePortManager>.Instance.AttachInputActionListener(ProcessTimecodeInput);

			ResetGroups();
		}

		protected override void OnActionRemoved(TimecodeInputAction timecodeInputAction) {
			bool isEmpty;
			
			lock (syncRoot) {
				timecodeActions = new System.Collections.Generic.List<TimecodeInputAction>(Actions);
				isEmpty = timecodeActions.Count == 0;
			}

			if (isEmpty) {
				PRIRORA.UtilsLib.Singleton<TimecodePortManager>.Instance.DetachInputActionListener(ProcessTimecodeInput);
			}

			ResetGroups();
		}

		private void ResetGroups() {
			lock (syncRoot) {
				previousGroup = null;
				nextGroup = null;
			}
		}

		public void ProcessTimecodeInput(object sender, TimecodeInputEventArgs input) {
			if (input == null || input.Data == null) {
				throw new ArgumentNullException("input");
			}
			
			// Data that is not a Timecode yields null, and the call then returns without firing.
			Timecode timecode = input.Data as Timecode;

			List<TimecodeInputAction> actionsToFire = null;
			
			lock (syncRoot) {
				if (timecodeActions.Count == 0 || timecode == null) {
					return;
				}

				// Timecode reached the cached next group: fire it, shift it to previousGroup and
				// scan the group after it, or use null past the end of the list.
				if (nextGroup != null && timecode == nextGroup.Data) {
					actionsToFire = timecodeActions.GetRange(nextGroup.Lower, nextGroup.Count);
					previousGroup = nextGroup;
					int nextIndex = nextGroup.Upper + 1;
					nextGroup = nextIndex < timecodeActions.Count
						? ScanGroupForward(nextIndex, (Timecode)timecodeActions.ElementAt(nextIndex).Data)
						: null;
				} else if (previousGroup != null && timecode == previousGroup.Data) {
					// Mirror case for timecode running backward onto the cached previous group.
					actionsToFire = timecodeActions.GetRange(previousGroup.Lower, previousGroup.Count);
					nextGroup = previousGroup;
					int previousIndex = previousGroup.Lower - 1;
					previousGroup = previousIndex >= 0
						? ScanGroupBackward(previousIndex, (Timecode)timecodeActions.ElementAt(previousIndex).Data)
						: null;
				} else if ((nextGroup != null && timecode > nextGroup.Data) ||
				           (previousGroup != null && timecode < previousGroup.Data) ||
				           (previousGroup == null && nextGroup == null)) {
					// Jumped past the cached groups, or nothing is cached: search all actions,
					// then rebuild groups around this timecode. A timecode strictly between the
					// two groups fires nothing.
					actionsToFire = timecodeActions.FindAll(w => (Timecode)w.Data == timecode).ToList();

					UpdateGroups(timecode);
				}
			}
			
			if (actionsToFire != null && actionsToFire.Count > 0) {
				FireActions(actionsToFire, input);
			}
			
		}

		/// <summary>
		/// Treats the first and last entries as the lowest and highest timecodes; taking the lock
		/// again is allowed because Monitor locks are reentrant.
		/// </summary>
		private void UpdateGroups(Timecode time) {
			lock (syncRoot) {
				Timecode first = (Timecode)timecodeActions[0].Data;
				Timecode last = (Timecode)timecodeActions[timecodeActions.Count - 1].Data;
				
				if (time < first) {
					previousGroup = null;
					nextGroup = ScanGroupForward(0, first);
				} else if (time > last) {
					nextGroup = null;
					previousGroup = ScanGroupBackward(timecodeActions.Count - 1, last);
				} else {
					// Finds the first entry later than time: the group ending just before it
					// becomes previousGroup and the group starting at it becomes nextGroup.
					for (int i = 0; i < timecodeActions.Count; i++) {
						Timecode current = (Timecode)timecodeActions[i].Data;
						if (current > time) {
							Timecode previous = (Timecode)timecodeActions[i - 1].Data;

							previousGroup = i != 0
								? ScanGroupBackward(i - 1, previous)
								: null;
							
							nextGroup = ScanGroupForward(i, current);
							
							break; //out of for loop
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts entries equal to time from start upward; with Data 10, 10, 20 a call at 0 stops
		/// at index 2, giving Lower 0 and Count 2.
		/// </summary>
		private TimecodeGroup ScanGroupForward(int start, Timecode time) {
			int index = start;

			lock (syncRoot) {
				for (; index < timecodeActions.Count && (Timecode)timecodeActions[index].Data == time; index++) {
				}
			}
			return new TimecodeGroup(start, index - start, time);
		}

		/// <summary>
		/// Walks down from start; with Data 10, 10, 20 a call at 1 stops at -1, giving Lower 0 and
		/// Count 2.
		/// </summary>
		private TimecodeGroup ScanGroupBackward(int start, Timecode time) {
			int index = start;

			lock (syncRoot) {
				for (; index >= 0 && (Timecode)timecodeActions[index].Data == time; index--) {
				}
			}
			return new TimecodeGroup(index + 1, start - index, time);
		}

		private static void FireActions(System.Collections.Generic.List<TimecodeInputAction> actions, TimecodeInputEventArgs input) {
			if (actions == null || actions.Count == 0) {
				//nothing to do
				return;
			}

			foreach (TimecodeInputAction timecodeInputAction in actions.Where(w => w != null)) {
				timecodeInputAction.Fire(input);
			}

			return;
		}
	}
}
