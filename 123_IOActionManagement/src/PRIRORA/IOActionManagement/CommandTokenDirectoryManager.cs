using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// Singleton action directory.
	/// </summary>
	internal sealed class CommandTokenDirectoryManager : TreeNodeSettingsDirectoryManager<TimecodeInputAction>
	{
		/// <summary>
		/// Cached group of equal-timecode actions just below the last timecode seen, used when
		/// timecode moves backward.
		/// </summary>
		private TimecodeDevice previousDevice;

		/// <summary>
		/// Cached group just above the last timecode seen, used when timecode moves forward.
		/// </summary>
		private TimecodeDevice nextDevice;
		
		/// <summary>
		/// A sorted copy of Actions that the timecode search indexes into; it is replaced whole,
		/// never edited in place.
		/// </summary>
		private List<TimecodeInputAction> timecodeActions =  new List<TimecodeInputAction>();
		
		/// <summary>
		/// Thread safety.
		/// </summary>
		private readonly object lockClass = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="CommandTokenDirectoryManager"/> class.
		/// </summary>
		public CommandTokenDirectoryManager() : base()
		{ }

		static readonly System.Lazy<CommandTokenDirectoryManager> instance = new System.Lazy<CommandTokenDirectoryManager>
            (() => {
		    return new CommandTokenDirectoryManager(); });
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static CommandTokenDirectoryManager CleanNetwork => instance.Value;
        /// <summary>
        /// Called when an <see cref="T:PRIRORA.TalbeVik.ActionBase" /> is added to this <see cref="T:PRIRORA.IOActionManagement.CommandTokenDirectoryManager" />.
        /// </summary>
        /// <param name="timecodeInputAction">Added action.</param>
        protected override void OnAdded(TimecodeInputAction timecodeInputAction)
		{
			if (timecodeInputAction == null)
			{
				throw new ArgumentNullException("timecodeInputAction");
			}
			lock (this.lockClass)
			{
				// Refresh the copy before dropping the caches, because their indexes point into
				// the old list.
				timecodeActions = new List<TimecodeInputAction>(Actions);
			}
			// Re-attached on every add; whether a repeat registers twice depends on
			// TimecodePortManager.
			UtilsLib.Singleton<TimecodePortManager>.Instance.AttachInputActionListener(UpdateStore);
			ClearSearchCaches();
		}

		/// <summary>
		/// Called when an <see cref="T:PRIRORA.TalbeVik.ActionBase" /> is removed from this <see cref="T:PRIRORA.IOActionManagement.CommandTokenDirectoryManager" />.
		/// </summary>
		/// <param name="timecodeInputAction">The timecode input action.</param>
		protected override void OnRemoved(TimecodeInputAction timecodeInputAction)
		{
			bool isEmpty;
			lock (this.lockClass)
			{
				timecodeActions = new List<TimecodeInputAction>(Actions);
				isEmpty = (timecodeActions.Count == 0);
			}
			// The listener is detached only once no timecode actions are left.
			if (isEmpty)
			{
				UtilsLib.Singleton<TimecodePortManager>.Instance.DetachInputActionListener(UpdateStore);
			}
			ClearSearchCaches();
		}

		/// <summary>
		/// Clears the timecode search caches.
		/// </summary>
		private void ClearSearchCaches()
		{
			lock (lockClass)
			{
				previousDevice = null;
				nextDevice = null;
			}
		}

		/// <summary>
		/// Updates the timecode device.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="input">The input.</param>
		/// <exception cref="System.ArgumentNullException">input</exception>
		public void UpdateStore(object sender, TimecodeInputEventArgs input)
		{
			if (input == null || input.Data == null)
			{
				throw new ArgumentNullException("input");
			}
			Timecode timecode = input.Data as Timecode;
			List<TimecodeInputAction> inputActions = null;
			lock (lockClass)
			{
				// Timecode input is ignored when no actions exist or the data is not a Timecode.
				if (timecodeActions.Count == 0 || timecode == null)
				{
					return;
				}
				// Fast path: the timecode equals the next group, so fire that group and step both
				// caches one group forward.
				if (!(nextDevice != null) || !(timecode == nextDevice.Data))
				{
					if (!(previousDevice != null) || !(timecode == previousDevice.Data))
					{
						// Search again only when the timecode jumps past a cached group, or when
						// no caches exist; a value between the two groups fires nothing and keeps
						// the caches.
						if ((nextDevice != null && timecode > nextDevice.Data) || (previousDevice != null && timecode < previousDevice.Data) || (previousDevice == null && nextDevice == null))
						{
							// Matches by equality only, so a jump fires only the actions at
							// exactly this timecode, not the ones skipped.
							inputActions = timecodeActions.FindAll((TimecodeInputAction timecodeInputAction) => ((Timecode)timecodeInputAction.Data) == timecode).ToList();
							RebuildTimecodeDevice(timecode);
						}
					}
					else
					{
						// Backward step: fire the previous group, and it becomes next.
						inputActions = timecodeActions.GetRange(previousDevice.Lower, previousDevice.Count);
						nextDevice = previousDevice;
						int num = previousDevice.Lower - 1;
						// Index -1 means the previous group was at the start of the list, so there
						// is no earlier group.
						previousDevice = ((num >= 0) ? CreateBackwardDevice(num, (Timecode)timecodeActions.ElementAt(num).Data) : null);
					}
				}
				else
				{
					inputActions = timecodeActions.GetRange(nextDevice.Lower, nextDevice.Count);
					previousDevice = nextDevice;
					int num = nextDevice.Upper + 1;
					// Past the last index there is no later group, so next becomes null.
					nextDevice = ((num < timecodeActions.Count) ? CreateForwardDevice(num, (Timecode)timecodeActions.ElementAt(num).Data) : null);
				}
			}
			if (inputActions != null && inputActions.Count > 0)
			{
				FireActions(inputActions, input);
			}
		}

		/// <summary>
		/// Rebuilds the timecode device so that both the prior and next indexes are known.
		/// </summary>
		/// <param name="input">The input.</param>
		private void RebuildTimecodeDevice(Timecode input)
		{
			lock (lockClass)
			{
				// The list is sorted, so the first and last entries give the lowest and highest
				// timecodes.
				Timecode timecode = (Timecode)timecodeActions[0].Data;
				Timecode timecode2 = (Timecode)timecodeActions[timecodeActions.Count - 1].Data;
				if (input < timecode)
				{
					previousDevice = null;
					nextDevice = CreateForwardDevice(0, timecode);
				}
				else if (input > timecode2)
				{
					nextDevice = null;
					previousDevice = CreateBackwardDevice(timecodeActions.Count - 1, timecode2);
				}
				else
				{
					// Finds the first action later than the input; the group just before it
					// becomes previous. Example: timecodes 10,20,20,30 and input 20 give previous
					// = indexes 1..2 and next = index 3.
					for (int i = 0; i < timecodeActions.Count; i++)
					{
						Timecode timecode3 = (Timecode)timecodeActions[i].Data;
						if (timecode3 > input)
						{
							// i is never 0 here, because the input is at least the first timecode,
							// so i - 1 is a valid index.
							Timecode prevTC = (Timecode)timecodeActions[i - 1].Data;
							previousDevice = ((i == 0) ? null : CreateBackwardDevice(i - 1, prevTC));
							nextDevice = CreateForwardDevice(i, timecode3);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates a timecode device by advancing through input actions that have the same
		/// timecode given by the action at the given <paramref name="timecodeInputActionIndex"/> index.
		/// </summary>
		/// <param name="timecodeInputActionIndex">Index of the timecode input action.</param>
		/// <param name="timecode">The timecode.</param>
		/// <returns></returns>
		private TimecodeDevice CreateForwardDevice(int timecodeInputActionIndex, Timecode timecode)
		{
			int num = timecodeInputActionIndex;
			lock (lockClass)
			{
				// Extends over the equal timecodes that follow. Example: from index 1 over 20,20
				// it stops at 3, giving Lower 1, Count 2.
				while (num < timecodeActions.Count && (Timecode)timecodeActions[num].Data == timecode)
				{
					num++;
				}
			}
			return new TimecodeDevice(timecodeInputActionIndex, num - timecodeInputActionIndex, timecode);
		}

		/// <summary>
		/// Creates a timecode device by going back through input actions that have the  
		/// same timecode given by the action at the given <paramref name="timecodeInputActionIndex"/> index.
		/// </summary>
		/// <param name="timecodeInputActionIndex">Index of the timecode input action.</param>
		/// <param name="timecode">The timecode.</param>
		/// <returns></returns>
		private TimecodeDevice CreateBackwardDevice(int timecodeInputActionIndex, Timecode timecode)
		{
			int num = timecodeInputActionIndex;
			lock (lockClass)
			{
				// Walks down over equal timecodes; num stops one below the group, so Lower = num +
				// 1.
				while (num >= 0 && (Timecode)timecodeActions[num].Data == timecode)
				{
					num--;
				}
			}
			return new TimecodeDevice(num + 1, timecodeInputActionIndex - num, timecode);
		}

		/// <summary>
		/// Fires the given input actions with the given timecode.
		/// </summary>
		/// <param name="timecodeActions">The timecode actions.</param>
		/// <param name="args">The arguments.</param>
		private static void FireActions(List<TimecodeInputAction> timecodeActions, TimecodeInputEventArgs args)
		{
			if (timecodeActions == null || timecodeActions.Count == 0)
			{
				return;
			}
			// Null entries are skipped; actions fire in the order of the list.
			foreach (TimecodeInputAction current in timecodeActions.Where((TimecodeInputAction inputAction) => inputAction != null))
			{
				current.Fire(args);
			}
		}

		/// <summary>
		/// A local class used to track timecode IO possibilities when performing IO search/replace operations.
		/// </summary>
		private class TimecodeDevice
		{
			/// <summary>
			/// Backing field of <see cref="Lower"/>.
			/// </summary>
			private int lower;

			/// <summary>
			/// Backing field of <see cref="Upper"/>.
			/// </summary>
			private int upper;

			/// <summary>
			/// Backing field of <see cref="Count"/>.
			/// </summary>
			private int count;

			/// <summary>
			/// Backing field of <see cref="Data"/>.
			/// </summary>
			private Timecode timecode;

			/// <summary>
			/// Initializes a new instance of the <see cref="T:PRIRORA.IOActionManagement.CommandTokenDirectoryManager+TimecodeDevice" /> class.
			/// </summary>
			/// <param name="lower">The lower.</param>
			/// <param name="count">The count.</param>
			/// <param name="timecode">The timecode.</param>
			public TimecodeDevice(int lower, int count, Timecode timecode)
			{
				Lower = lower;
				Count = count;
				// Upper is inclusive; for example, Lower 1 and Count 2 give Upper 2.
				Upper = lower + count - 1;
				Data = timecode;
			}

			/// <summary>
			/// Gets the lower.
			/// </summary>
			/// <value>
			/// The lower.
			/// </value>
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

			/// <summary>
			/// Gets the upper.
			/// </summary>
			/// <value>
			/// The upper.
			/// </value>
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

			/// <summary>
			/// Gets the count.
			/// </summary>
			/// <value>
			/// The count.
			/// </value>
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

			/// <summary>
			/// Gets the timecode.
			/// </summary>
			/// <value>
			/// The timecode.
			/// </value>
			public Timecode Data
			{
				get
				{
					return timecode;
				}
				private set
				{
					timecode = value;
				}
			}
		}
	}
}
