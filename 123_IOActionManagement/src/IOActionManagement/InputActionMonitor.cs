using System;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using System.Collections.Generic;
using System.Linq;

namespace IOActionManagement
{
	/// <summary>
	/// Fires timecode input actions. The window logic takes _actions as sorted by timecode, so
	/// equal timecodes sit next to each other.
	/// </summary>
	internal sealed class InputActionMonitor : ActivatorStackDriveConverter<TimecodeInputAction>
	{
		private List<TimecodeInputAction> _actions = new List<TimecodeInputAction>();

		private readonly object _actionLock = new object();

		/// <summary>
		/// Index range of the nearest timecode below the last input; null when none is known or
		/// none lies below.
		/// </summary>
		private WindowList _lowerBound = null;

		/// <summary>
		/// Index range of the nearest timecode above the last input; null when none is known or
		/// none lies above.
		/// </summary>
		private WindowList _upperBound = null;

		private static readonly Lazy<InputActionMonitor> DefaultInstance = new Lazy<InputActionMonitor>(() => new InputActionMonitor());

		///<summary>
		/// The singleton instance of the InputActionMonitor.
		///</summary>
		public static InputActionMonitor Instance
		{
			get { return InputActionMonitor.DefaultInstance.Value; }
		}

		/// <summary>
		/// Refreshes the action list and attaches the timecode listener.
		/// </summary>
		/// <param name="timecodeInputAction">Timecode input action.</param>
		protected override void DisposeStream(TimecodeInputAction timecodeInputAction)
		{
			if (timecodeInputAction == null)
				throw new ArgumentNullException("timecodeInputAction");

			lock (_actionLock)
			{
				// Works on a copy so matching never walks the live collection.
				_actions = new List<TimecodeInputAction>(DeployCommand);
				ResetBounds();
			}

			Singleton<TimecodePortManager>.Instance.AttachInputActionListener(OnTimecodeInput);

			// The old windows hold indexes into the previous list, so they must be dropped.
			ResetBounds();
		}

		/// <summary>
		/// Refreshes the action list and detaches the timecode listener when no action is left.
		/// </summary>
		/// <param name="timecodeInputAction">Timecode input action.</param>
		protected override void BatchBuildEmulator(TimecodeInputAction timecodeInputAction)
		{
			bool isEmpty;

			lock (_actionLock)
			{
				// Works on a copy so matching never walks the live collection.
				_actions = new List<TimecodeInputAction>(DeployCommand);

				isEmpty = _actions.Count == 0;
				ResetBounds();
			}

			if (isEmpty)
				Singleton<TimecodePortManager>.Instance.DetachInputActionListener(OnTimecodeInput);

			// The old windows hold indexes into the previous list, so they must be dropped.
			ResetBounds();
		}

		/// <summary>
		/// Resets the bounds.
		/// </summary>
		private void ResetBounds()
		{
			lock (_actionLock)
			{
				_lowerBound = null;
				_upperBound = null;
			}
		}

		/// <summary>
		/// Actions are fired outside the lock, so a handler can change the list without
		/// deadlocking.
		/// </summary>
		public void OnTimecodeInput(object sender, TimecodeInputEventArgs e)
		{
			var matcher = new TimecodeMatcher();

			if (e == null || e.Data == null)
				throw new ArgumentNullException("input");

			matcher.Target = e.Data as Timecode;

			List<TimecodeInputAction> matchingActions = null;

			lock (_actionLock)
			{
				if (_actions.Count == 0 || matcher.Target == null)
					return;

				// Input reached the window above: fire it, it becomes the lower window, and the
				// next distinct timecode becomes the upper one.
				if (_upperBound != null && matcher.Target == _upperBound.Data)
				{
					// We tenaciously go after upper matches -- we want to get all upper matches before we start recalculating
					// the upper and lower bounds.
					matchingActions = _actions.GetRange(_upperBound.Lower, _upperBound.Count);
					_lowerBound = _upperBound;
					int newUpperIndex = _upperBound.Upper + 1;
					// The upper window ends at _actions.Count, so the next distinct timecode
					// begins at Upper + 1.
					_upperBound = newUpperIndex < _actions.Count ? FindUpperWindow(newUpperIndex, (Timecode)_actions.ElementAt(newUpperIndex).Data) : null;
				}
				else if (_lowerBound != null && matcher.Target == _lowerBound.Data)
				{
					// Then we tenaciously go after lower matches.
					matchingActions = _actions.GetRange(_lowerBound.Lower, _lowerBound.Count);
					_upperBound = _lowerBound;
					// Mirror of the upper case, moving toward the start of the list.
					int newLowerIndex = _lowerBound.Lower - 1;
					_lowerBound = newLowerIndex >= 0 ? FindLowerWindow(newLowerIndex, (Timecode)_actions.ElementAt(newLowerIndex).Data) : null;
				}
				else if (_upperBound != null && matcher.Target > _upperBound.Data || _lowerBound != null && matcher.Target < _lowerBound.Data || (_lowerBound == null && _upperBound == null))
				{
					// The timecode left the current bounds, so the matching actions are searched in the whole list
					// and the upper and lower match bounds are recalculated.
					matchingActions = _actions.FindAll(matcher.Matches).ToList();
					// With timecodes [10,20,20,30] and input 20, lower becomes {0,1,10} and upper
					// {3,1,30}.
					RecalculateBounds(matcher.Target);
				}
			}

			if (matchingActions != null && matchingActions.Count > 0)
			{
				FireActions(matchingActions, e);
			}
		}

		// Recalculate the upper and lower match bounds. We know they've changed at this point.
		private void RecalculateBounds(Timecode timecode)
		{
			lock (_actionLock)
			{
				Timecode startingTimeCode = (Timecode)_actions[0].Data;

				Timecode endingTimeCode = (Timecode)_actions[_actions.Count - 1].Data;

				if (timecode < startingTimeCode)
				{
					// The match spot is off the beginning of the list
					_lowerBound = null;
					_upperBound = FindUpperWindow(0, startingTimeCode);
				}
				else if (timecode > endingTimeCode)
				{
					// The match spot is off the end of the list
					_upperBound = null;
					_lowerBound = FindLowerWindow(_actions.Count - 1, endingTimeCode);
				}
				else
				{
					// The match spot is somewhere in the middle of the list
					for (var i = 0; i < _actions.Count; i++)
					{
						Timecode actionTimeCode = (Timecode)_actions[i].Data;

						if (actionTimeCode > timecode)
						{
							// i is at least 1 here, since input not below the first timecode means
							// index 0 is not greater.
							Timecode lowerTimeCode = (Timecode)_actions[i - 1].Data;

							_lowerBound = i != 0 ? FindLowerWindow(i - 1, lowerTimeCode) : null;
							_upperBound = FindUpperWindow(i, actionTimeCode);
							return;
						}
					}
				}
			}
		}

		///<summary>
		/// Scan the list for the upper bound of the specified timecode.
		///</summary>
		private WindowList FindUpperWindow(int index, Timecode timecode)
		{
			int upperBound = index;

			lock (_actionLock)
			{
				// Stops at the end of the list or at the first different timecode.
				while (upperBound < _actions.Count && (Timecode)_actions[upperBound].Data == timecode)
				{
					++upperBound;
				}
			}
			return new WindowList(index, upperBound - index, timecode);
		}

		///<summary>
		/// Scan the list for the lower bound of the specified timecode.
		///</summary>
		private WindowList FindLowerWindow(int index, Timecode timecode)
		{
			int lowerBound = index;

			lock (_actionLock)
			{
				while (lowerBound >= 0 && (Timecode)_actions[lowerBound].Data == timecode)
				{
					--lowerBound;
				}
			}
			// Before the loop ends, lowerBound sits one below the run, hence the +1.
			return new WindowList(lowerBound + 1, index - lowerBound, timecode);
		}

		private static void FireActions(List<TimecodeInputAction> actions, TimecodeInputEventArgs e)
		{
			if (actions == null || actions.Count == 0)
				return;

			// Null entries in the match list are skipped.
			foreach (var action in actions.Where(tAction => tAction != null))
			{
				action.Fire(e);
			}
		}

		///<summary>
		/// A private information structure describing a contiguous "window" on the list of timecode input actions.
		///</summary>
		private class WindowList
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="WindowList"/> class.
			/// </summary>
			/// <param name="lower">Lower bound -- the inclusive lower bound of the range</param>
			/// <param name="count">Count -- the count of objects in this range</param>
			/// <param name="data">The timecode in this range</param>
			public WindowList(int lower, int count, Timecode data)
			{
				Lower = lower;

				Count = count;

				// Upper is inclusive: lower 3, count 2 gives Upper 4.
				Upper = lower + count - 1;

				Data = data;
			}

			/// <summary>
			/// Gets or sets the lower bound.
			/// </summary>
			/// <value>The lower.</value>
			public int Lower { get; private set; }

			/// <summary>
			/// Gets or sets the upper bound.
			/// </summary>
			/// <value>The upper.</value>
			public int Upper { get; private set; }

			/// <summary>
			/// Gets or sets the count.
			/// </summary>
			/// <value>The count.</value>
			public int Count { get; private set; }

			/// <summary>
			/// Gets or sets the data.
			/// </summary>
			/// <value>The data.</value>
			public Timecode Data { get; private set; }
		}

        /// <summary>
        /// Carries the target so the match test can be passed to FindAll.
        /// </summary>
        private sealed class TimecodeMatcher
        {
            public Timecode Target;

            public bool Matches(TimecodeInputAction action)
            {
                return (Timecode)action.Data == this.Target;
            }
        }
    }
}
