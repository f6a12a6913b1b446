using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// TimecodeInputAction host
	/// </summary>
	sealed class TemplateTable : TeltanexConverter<TimecodeInputAction>
	{
		private static readonly Lazy<TemplateTable> _lazy = new Lazy<TemplateTable>(CreateInstance);
		public static TemplateTable DetachContext => _lazy.Value;
		#region Fields
		/// <summary>
		/// Separate from the base class lock; it guards the local copy of the actions and the two
		/// tracked ranges.
		/// </summary>
		private readonly object _lock = new object();
        private TimecodeRange _nextRange;
        private TimecodeRange _previousRange;
        /// <summary>
        /// A copy of the base registry in SortOn order, replaced after every add or remove; the
        /// range search depends on equal timecodes lying next to each other.
        /// </summary>
        private List<TimecodeInputAction> _actions = new List<TimecodeInputAction>();
	    #endregion

	    #region Construction and Destruction
        /// <summary>
		/// Default Constructor
		/// </summary>
		public TemplateTable() : base()
		{}
		#endregion

	    #region Event Handling Utilities
		/// <summary>
		/// Override base method to load lists of timecodes and actions
		/// </summary>
		/// <param name="timecodeInputAction">The Timecode Input Action to add</param>
		protected override void EnableAspect(TimecodeInputAction timecodeInputAction)
		{
			if( timecodeInputAction == null )
			{
				throw new ArgumentNullException( "timecodeInputAction" );
			}

			lock(_lock)
			{
				// Takes a fresh snapshot so the timecode handler sees the added action.
				_actions = new List<TimecodeInputAction>(DeleteFunction);
			}
			// Attached on every add, not just the first.
			Singleton<TimecodePortManager>.Instance.AttachInputActionListener(UncheckGroup);
			// Clearing both ranges makes the next timecode go through the full match and
			// recalculation path.
			ResetRanges();
		}

	    /// <summary>
	    /// Override base method to remove timecodes and actions
	    /// </summary>
	    /// <param name="timecodeInputAction">The Timecode Input Action to remove</param>
	    protected override void DeleteClient(TimecodeInputAction timecodeInputAction)
		{
			bool lastItem;
			lock (_lock)
			{
				_actions = new List<TimecodeInputAction>(DeleteFunction);
				// The listener is detached only when the last action is gone.
				lastItem = _actions.Count == 0;
			}
			if (lastItem)
			{
				Singleton<TimecodePortManager>.Instance.DetachInputActionListener(UncheckGroup);
			}
			ResetRanges();
		}

		/// <summary>
		/// Reset list positions 
		/// </summary>
		private void ResetRanges()
		{
			lock(_lock)
			{
				_previousRange = null;
				_nextRange = null;
			}
		}

		/// <remarks>
		/// Relevant actions are kept in a list sorted by timecode.  The goal of this algorithm is to 
		/// iterate through that list, firing timecode input actions whose timecodes
		/// have been reached by the current time.
		/// 
		/// The ranges of actions just below and just above the last incoming timecode are tracked,
		/// so that reaching either of them fires its actions and moves the ranges along.
		/// If an incoming timecode skips past the tracked ranges, the ranges are recalculated.
		/// </remarks>
		/// <summary>
		/// This function is called whenever a new timecode is written to the reader.  It handles firing timecode actions which have been reached
		/// </summary>
		/// <param name="sender">The sender of the timecode</param>
		/// <param name="input">The incoming timecode data</param>
		public void UncheckGroup(object sender, TimecodeInputEventArgs input)
		{
			//handle the null case
			if (input == null || input.Data == null)
			{
				throw new ArgumentNullException("input");
			}

			TimecodeMatcher matcher = new TimecodeMatcher
			{
				Value = input.Data as Timecode
			};
			List<TimecodeInputAction> actionsToFire = null;
			lock(_lock)
			{
				// No actions, or data that is not a Timecode, fires nothing and leaves the ranges
				// alone.
				if (_actions.Count == 0 || matcher.Value == (Timecode) null)
				{
					return;
				}
				//get new pulses and update ranges

				if (null != _nextRange && matcher.Value == _nextRange.Data)
				{
					// Exact hit on the range ahead: fire it, make it the previous range, and track
					// the next run of equal timecodes. Example: timecodes 10,10,20 with next 10 at
					// 0..1 fire indices 0 and 1 and then track 20 at index 2.
					actionsToFire = _actions.GetRange(_nextRange.Lower, _nextRange.Count);
					_previousRange         = _nextRange;
					int index         = _nextRange.Upper + 1;
					_nextRange      = index < _actions.Count ? FindForward(index, (Timecode)_actions.ElementAt(index).Data) : null;
				}

				else if (null != _previousRange && matcher.Value == _previousRange.Data)
				{
					// Exact hit on the range behind, for timecode running backwards: fire it and
					// move both ranges down one run.
					actionsToFire = _actions.GetRange(_previousRange.Lower, _previousRange.Count);
					_nextRange         = _previousRange;
					int index         = _previousRange.Lower - 1;
					_previousRange      = index >= 0 ? FindReverse(index, (Timecode)_actions.ElementAt(index).Data) : null;
				}

				else if (_nextRange != null && matcher.Value > _nextRange.Data || _previousRange != null && matcher.Value < _previousRange.Data)
				{
					// A skip past either range moves the ranges without firing the actions skipped
					// over.
					CalculateRanges(matcher.Value);
				}

				else if(_previousRange == null && _nextRange == null)
				{
					// With no ranges tracked, every action whose timecode equals the input fires,
					// then the ranges are rebuilt around it.
					actionsToFire = _actions.FindAll( matcher.Matches ).ToList();
					CalculateRanges(matcher.Value);
				}
			}

			if (null != actionsToFire && actionsToFire.Count > 0)
			{
				// Fires outside the lock so action handlers cannot block incoming timecode or
				// reenter the lock.
				FireActions(actionsToFire, input);
			}
		}
		#endregion

	    #region Helpers
		/// <summary>
		/// Calculate initial index positions for list ranges
		/// </summary>
		/// <param name="incoming">New pulse to use for calculations</param>
		private void CalculateRanges(Timecode incoming)
		{
			lock(_lock)
			{
				// Called only with a non-empty list, which the handler checks first.
				Timecode initial = (Timecode)_actions[0].Data;
				Timecode final = (Timecode)_actions[_actions.Count - 1].Data;
				if (incoming < initial)
				{
					_previousRange = null;
					_nextRange = FindForward(0, initial);
				}
				else if (incoming > final)
				{
					_nextRange = null;
					// Past the last timecode only a range behind exists.
					_previousRange = FindReverse(_actions.Count - 1, final);
				}
				else
				{
					for (int i = 0; i < _actions.Count; i++)
					{
						Timecode t = (Timecode)_actions[i].Data;

						// The first larger timecode becomes the range ahead and the run just
						// before it becomes the range behind.
						if (t > incoming)
						{
							Timecode prev = (Timecode)_actions[i-1].Data;
							_previousRange = i != 0 ? FindReverse(i - 1, prev) : null;
							_nextRange = FindForward(i, t);
							break;
						}
					}		
				}
			}
		}

		/// <summary>
		/// Forward search
		/// </summary>
		/// <param name="startIndex">Index to begin search</param>
		/// <param name="value">Value to be found</param>
		/// <returns>Index of new range</returns>
		private TimecodeRange FindForward(int startIndex, Timecode value)
		{
			int ind = startIndex;
			lock (_lock)
			{
				for (;
				     ind < _actions.Count && (Timecode)_actions[ind].Data == value;
				     ind++)
				{ }
			}
			// Counts the run of equal timecodes from startIndex upward; e.g. start 2 over
			// 5,7,7,7,9 gives Lower 2 and Count 3 for value 7.
			return new TimecodeRange(startIndex, ind - startIndex, value);
		}

	    /// <summary>
	    /// Reverse search
	    /// </summary>
	    /// <param name="startIndex">Index to begin search</param>
	    /// <param name="value">Value to be found</param>
		/// <returns>Index of new range</returns>
		private TimecodeRange FindReverse( int startIndex, Timecode value)
		{
			int ind = startIndex;
			lock (_lock)
			{
				for (; ind >= 0 && (Timecode)_actions[ind].Data == value; ind--)
				{ }
			}
			// Counts the run downward; e.g. start 3 over 5,7,7,7,9 gives Lower 1 and Count 3.
			return new TimecodeRange(ind + 1, startIndex - ind, value);
		}

	    /// <summary>
	    /// Fire the actions that are not null
	    /// </summary>
	    /// <param name="actions">The actions to fire</param>
	    /// <param name="at">The timecode data that triggered the actions</param>
		private static void FireActions(List<TimecodeInputAction> actions, TimecodeInputEventArgs at)
		{
			if (actions == null || actions.Count <= 0)
			{
				return;
			}
			// Null entries are skipped.
			foreach (TimecodeInputAction action in actions.Where(IsNotNull))
			{
				action.Fire( at );
			}
		}

		private static bool IsNotNull(TimecodeInputAction action)
		{
			return null != action;
		}
		#endregion

		private static TemplateTable CreateInstance()
		{
			return new TemplateTable();
		}

		// inner class for storing consecutive timecodes
		private class TimecodeRange
		{
		    public int Lower { get; private set; }
		    public int Upper{ get; private set; }
		    public int Count { get; private set; }
		    public Timecode Data { get; private set; }

		    public TimecodeRange( int low, int size, Timecode val )
			{
				Lower = low;
				Count = size;
				// Inclusive last index, e.g. Lower 2 and Count 3 give Upper 4.
				Upper = low + size - 1;
				Data = val;
			}
		}

		private sealed class TimecodeMatcher
		{
			public Timecode Value;

			public bool Matches(TimecodeInputAction action)
			{
				// Compares by Timecode equality against the incoming value.
				return (Timecode)action.Data == Value;
			}
		}
	}
}
